/*
 * Refreshes the cached content status against the CMS for three views: the top page, the new
 * arrivals list and a single folder. Each public reload forces the browser to reload, shows the
 * loading indicator and selects up to 1000 cached entries, least recently checked first. It passes
 * them to UpdateContentsStatus, which asks the CMS for new arrivals, compares ETags and writes the
 * status and check time back through the content DAO. Each reload then redraws its own view.
 * Errors in the status update are logged and not rethrown, so the redraw still runs.
 */
using Com.Pelvitia.Bspf.Lib.Cms.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using CDef = Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Dao;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using log4net;
using log4net.Util;

namespace Com.Pelvitia.Bspf.Lib.Logic
{
    /// <summary>
    /// コンテンツ再読込系処理ロジッククラス
    /// </summary>
    public class ContentReloadLogic : TopPageLogic
    {
        /// <summary>
        /// Used only by UpdateContentsStatus, to log exceptions it catches.
        /// </summary>
        private static ILog Logger = LogManager.GetLogger(typeof(ContentReloadLogic));

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="context"></param>
        public ContentReloadLogic(IBspfContext context)
            : base(context)
        {
        }

        /// <summary>
        /// TOPページ再読込
        /// </summary>
        /// <returns></returns>
        public async Task ReloadTopPage()
        {
            // コンテンツ一覧再取得
            Context.WebViewManager.Browser.ForceReload();
            await Context.WebViewManager.ShowLoading(true);
            var allContents = Context.PersistenceManager.ContentCacheManager.GetRegisteredList(LoginInfo, Server);
            // Keeps only content types in CodesOfContent plus folders, in ascending order of last
            // CMS check. With 2500 such entries, only the 1000 checked longest ago are sent and
            // the other 1500 are not checked in this call.
            var updatableContents =
                allContents
                .Where(c => Persistence.CDef.ContentType.CodesOfContent.Contains(c.ContentType) || c.ContentType == CDef.ContentType.Folder.Code)
                .OrderBy(c => c.LastCheckTimeOnCmsAt)
                .Take(1000)
                .ToList();

            await UpdateContentsStatus(updatableContents);
            // グリッドを更新する
            await Context.WebViewManager.LoadTopPage(false);
        }

        /// <summary>
        /// 新着更新
        /// </summary>
        /// <returns></returns>
        public async Task<Content> ReloadNewArrivals()
        {
            // コンテンツ一覧再取得
            Context.WebViewManager.Browser.ForceReload();
            await Context.WebViewManager.ShowLoading(true);
            var allContents = Context.PersistenceManager.ContentCacheManager.GetRegisteredList(LoginInfo, Server);
            var updatableContents =
                allContents
                .Where(c => Persistence.CDef.ContentType.CodesOfContent.Contains(c.ContentType) || c.ContentType == CDef.ContentType.Folder.Code)
                .OrderBy(c => c.LastCheckTimeOnCmsAt)
                .Take(1000)
                .ToList();

            await UpdateContentsStatus(updatableContents);

            // The returned Content comes from the inherited UpdateNewArrivalList, after the
            // statuses above have been saved.
            return await UpdateNewArrivalList();
        }
        /// <summary>
        /// フォルダ再読込
        /// </summary>
        /// <returns></returns>
        public async Task<Content> ReloadFolder(Content folder)
        {
            Context.WebViewManager.Browser.ForceReload();
            await Context.WebViewManager.ShowLoading(true);
            // Selects the folder itself and its direct children only, by ContentUuidParent, with
            // no content type filter, unlike the other reloads.
            var allContents =
                Context.PersistenceManager.ContentCacheManager.GetRegisteredList(LoginInfo, Server)
                .Where(c => c.ContentUuid == folder.ContentUuid || c.ContentUuidParent == folder.ContentUuid);
            var updatableContents =
                allContents
                .OrderBy(c => c.LastCheckTimeOnCmsAt)
                .Take(1000)
                .ToList();

            await UpdateContentsStatus(updatableContents);

            // The folder view is reloaded from the local cache after the status check finishes.
            await Execute(folder.ContentUuid, Context.LoginInfo, folder, false);
            // Returns the same folder instance the caller passed in.
            return folder;
        }

        /// <summary>
        /// コンテンツステータスのアップデート
        /// </summary>
        /// <param name="contents">チェック対象コンテンツ</param>
        /// <returns></returns>
        public async Task UpdateContentsStatus(IList<Content> contents)
        {
            // Failures from the CMS call or the DAO are caught below, so callers never see an
            // exception from this method.
            try
            {
                // Keyed by ContentUuid so each server result can be matched back to its cached
                // entry; for a duplicate UUID in the input the last entry is kept.
                var targets = new Dictionary<string, Content>(contents.Count);
                foreach (var content in contents)
                {
                    targets[content.ContentUuid] = content;
                }

                // チェック
                var results = await CmsInterface.GetNewArrivals(contents.ToArray());

                var updateEntries = new List<Content>(results.Count);
                var noUpdateEntries = new List<Content>(results.Count);

                // One timestamp is taken for the whole batch, so every entry matched in this call
                // gets the same LastCheckTimeOnCmsAt.
                var lastCheckTime = DateTime.Now;

                foreach (var result in results)
                {
                    Content entry;
                    // Results whose UUID was not sent are skipped. Sent entries that are missing
                    // from the results keep their old status and check time and are not written.
                    if (targets.TryGetValue(result.ContentUuid, out entry))
                    {
                        // A null server timestamp leaves the stored LastUpdatedOnCmsAt as it was.
                        if (result.LastUpdatedOnCmsAt != null)
                        {
                            entry.LastUpdatedOnCmsAt = result.LastUpdatedOnCmsAt;
                        }
                        entry.LastCheckTimeOnCmsAt = lastCheckTime;
                        // ETagが一緒なら更新無し
                        if (entry.ETag == result.ETag)
                        {
                            // A matching ETag sets the status to Downloaded even if the entry was
                            // Updatable before.
                            entry.ContentStatus = CDef.ContentStatus.Downloaded.Code;
                            noUpdateEntries.Add(entry);
                        }
                        // 上記以外は更新対象
                        else
                        {
                            // Any ETag difference marks the entry Updatable. This includes a null
                            // ETag on only one side.
                            entry.ContentStatus = CDef.ContentStatus.Updatable.Code;
                            updateEntries.Add(entry);
                        }
                    }
                }

                // Unchanged and updatable entries are written in two separate calls. If the second
                // call throws, the first call's writes still stand.
                Context.PersistenceManager.SqlHelper.GetContentDao().UpdateAll(noUpdateEntries);
                Context.PersistenceManager.SqlHelper.GetContentDao().UpdateAll(updateEntries);
            }
            catch (Exception exc)
            {
                // Entries already changed in memory stay changed here even when saving them
                // failed.
                Logger.Error(exc.Message, exc);
            }
        }
    }
}
