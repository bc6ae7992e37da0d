/*
 * Refreshes the status of locally registered contents against the CMS. Up to 1000 content-type or
 * folder entries are selected, oldest LastCheckTimeOnCmsAt first, so repeated runs work through
 * the whole registered list. They are sent to GetNewArrivals, and each returned status is matched
 * back to its local entity by ContentUuid. Matches are sorted into deleted, unchanged and
 * updatable groups. All three groups are saved, but only the updatable ones are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Persistence;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Util;

namespace Com.Pelvitia.Bspf.Lib.Logic {

    /// <summary>
    /// コンテンツのステータスアップデートロジック.
    /// </summary>
    internal class ContentStatusUpdateLogic : AbsCmsSessionLogic {

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="context">context</param>
        public ContentStatusUpdateLogic(IBspfContext context) : base(context) {
        }

        /// <summary>
        /// コンテンツのステータスを更新。
        /// </summary>
        /// <returns>コンテンツ更新結果</returns>
        public async Task<IList<Content>> UpdateContentStatus() {

            // 登録済コンテンツを取得。
            IList<Content> registeredList = this.Context.PersistenceManager.ContentCacheManager.GetRegisteredList(this.LoginInfo, this.Server);

            // コンテンツ(バンドルのみ)を取得し、直近更新から指定件数を処理対象とする。
            var contents = registeredList.Where((c) => {
                        // マテリアルとコンテンツマテリアル・フォルダも対象に加える
                        return ((ContentType.CodesOfContent.Contains(c.ContentType)) || (c.ContentType == ContentType.Folder.Code));
                    })
                    .OrderBy(c => c.LastCheckTimeOnCmsAt)
                    .Take(1000)
                    .ToList();

            // Verification用に、UuidをキーとしたDictionaryを構築しておく
            Dictionary<string, Content> contentsMap = new Dictionary<string, Content>(contents.Count);
            // The map lets each CMS response be resolved back to the exact local instance, so the
            // changes below land on the objects that get saved.
            foreach (var content in contents)
            {
                // Dictionary.Add throws if two selected contents share a ContentUuid.
                contentsMap.Add(content.ContentUuid, content);
            }

            // 更新申請。
            IList<Content> cmsUpdateStatuses = await this.CmsInterface.GetNewArrivals(contents.ToArray());

            // The CMS response count sets the list capacity, since each response adds to at most
            // one of the three lists.
            var countUpdates = cmsUpdateStatuses.Count;
            var updateResult = new List<Content>(countUpdates); // 戻り値用
            var deleteResult = new List<Content>(countUpdates); // 削除用
            var contentResult = new List<Content>(countUpdates); // 更新なし（downloaded）用
            // 共通更新日時。
            var now = DateTime.Now;

            // Responses whose ContentUuid is not in the map are ignored and do not change the
            // database.
            foreach (var updateStatus in cmsUpdateStatuses) {

                // 引けたContentをTeputra側に受け渡すのが目的なので、
                // 条件指定のインスタンスでそのまま返す。

                if ((ContentStatus.IsContentDeletedOnServer(updateStatus.ContentStatusAsContentStatus)) || 
                    (updateStatus.IsDownloadRestricted))
                {
                    // 配信終了あるいはダウンロード禁止になった場合はダウンロード済コンテンツから削除。
                    Content targetContent;
                    // A deleted or restricted response with no local match is simply skipped by
                    // the continue below.
                    if (contentsMap.TryGetValue(updateStatus.ContentUuid, out targetContent))
                    {
                        targetContent.ContentStatus = ContentStatus.Deleted.Code;
                        // This takes a new clock reading, so it can be marginally later than the
                        // shared now stamped on LastCheckTimeOnCmsAt.
                        targetContent.PublicationEndAt = DateTime.Now;
                        targetContent.LastCheckTimeOnCmsAt = now;
						// The restriction flag is copied, so an entry removed only for restriction
						// still records that reason.
						targetContent.IsDownloadRestricted = updateStatus.IsDownloadRestricted;
                        deleteResult.Add(targetContent);
                    }
                    // Deleted entries skip the ETag comparison, so they never also land in the
                    // unchanged or updatable lists.
                    continue;
                }

                // 検証用Dictionaryから、対象となるContentオブジェクトを検索
                Content requestedContent;
                if (contentsMap.TryGetValue(updateStatus.ContentUuid, out requestedContent))
                {
                    // CMS側の更新日時が取得できた場合のみ上書きする
                    if (updateStatus.LastUpdatedOnCmsAt.HasValue)
                    {
                        // If the CMS sends no update time, the stored LastUpdatedOnCmsAt is kept.
                        requestedContent.LastUpdatedOnCmsAt = updateStatus.LastUpdatedOnCmsAt;
                    }

                    // 例えばETagが存在しないケース(フォルダなど)もあるので、アップデートチェック日時は
                    // ContentUuidが一致した場合のみ更新
                    requestedContent.LastCheckTimeOnCmsAt = now;

                    // Equal ETags mean the local copy matches the CMS version. Any difference
                    // marks the entry as updatable.
                    if (requestedContent.ETag == updateStatus.ETag)
                    {
                        // ダウンロード済みにする。
                        requestedContent.ContentStatus = ContentStatus.Downloaded.Code;
                        // Unchanged entries are saved with their new check time but are not
                        // returned.
                        contentResult.Add(requestedContent);

                    } else {
                        // 更新ありにする。
                        requestedContent.ContentStatus = ContentStatus.Updatable.Code;
                        // Only this list reaches the caller, as the set of contents that need a
                        // new download.
                        updateResult.Add(requestedContent);
                    }
                }
            }

            // Updateが必要なものをDBに保存。
            this.Context.PersistenceManager.SqlHelper.GetContentDao().UpdateAll(deleteResult);
            // Each group is written with its own UpdateAll call, so deleted, unchanged and
            // updatable entries are all persisted.
            this.Context.PersistenceManager.SqlHelper.GetContentDao().UpdateAll(contentResult);
            this.Context.PersistenceManager.SqlHelper.GetContentDao().UpdateAll(updateResult);

            // Deleted entries are saved but not returned, so the caller sees only the updatable
            // contents.
            return updateResult;
        }
    }
}
