/*
 * Tracks one batch download of tree contents in a BatchDownload record. The record is built at
 * construction and registered with an optional manager. Each success or failure call increments
 * either the folder or the content counters, depending on the uuid, and pushes the record to the
 * manager. SetupFinished stamps the end time and pushes the record once more.
 */
using System;
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Cms.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Util;

namespace Com.Pelvitia.Bspf.Lib.Dto
{
    /// <summary>
    /// ツリーコンテンツのバッチダウンロードの結果を表現する。
    /// </summary>
    [Obsolete("ダウンロードのキュー対応で未使用となりました。")]
    public class ContentSaveResult
    {
        // バッチダウンロード本体
        public readonly BatchDownload Result;

        // 終了処理を担当するマネージャ
        public IBatchDownloadManager BatchDownloadManager { get; set; }

        /// <summary>
        /// A null download type becomes AllInSite, a null user gives user id 0 and a null server
        /// gives server id 1.
        /// </summary>
        public ContentSaveResult(
            CountOfItemsDto all, User u, Server s, DownloadType t = null, IBatchDownloadManager manager = null
        )
        {
            if (t == null)
            {
                t = DownloadType.AllInSite;
            }

            // The ids are filled in after creation but before registration, so the manager sees
            // them on Register.
            this.Result = CreateResultInstance(all, t);
            this.Result.UserId = (u == null) ? 0 : u.Id;
            this.Result.ServerId = (s == null) ? 1 : s.Id;
            this.BatchDownloadManager = manager;
            manager?.Register(Result);
        }

        // 当クラスのインスタンスを生成
        protected virtual BatchDownload CreateResultInstance(CountOfItemsDto all, DownloadType t)
        {
            // Starts in the Running state, with the start time set to now and the totals taken
            // from the counts passed in.
            var d = new BatchDownload();
            d.CountOfAllContents = all.CountOfContent;
            d.CountOfAllFolders = all.CountOfFolder;
            d.DownloadingState = (ProcessState.Running).Code;
            d.DownloadStartedAt = DateTime.Now;
            d.DownloadType = t.Code;

            return d;
        }

        /// <summary>
        /// Returns this so calls can be chained.
        /// </summary>
        public ContentSaveResult CountSccess(string uuid)
        {
            CountUp(uuid, true);
            return this;
        }

        public ContentSaveResult CountFailure(string uuid)
        {
            CountUp(uuid, false);
            return this;
        }

        protected void CountUp(string uuid, bool success)
        {
            var r = this.Result;

            // ContentUtil.IsUuidFolder decides whether the uuid counts toward the folder totals or
            // the content totals.
            if (ContentUtil.IsUuidFolder(uuid))
            {
                if (success)
                {
                    r.CountOfSuccessFolders++;
                }
                else
                {
                    r.CountOfFailedFolders++;
                }
            }
            else
            {
                if (success)
                {
                    r.CountOfSuccessContents++;
                }
                else
                {
                    r.CountOfFailedContents++;
                }
            }

            // The manager is updated after every single increment, not in batches.
            this.BatchDownloadManager?.Update(r);
        }

        public void SetupFinished()
        {
            // The finish time is set first so the update sent to the manager carries it.
            this.Result.SetupFinished(DateTime.Now);
            this.BatchDownloadManager?.Update(this.Result);
        }
    }
}
