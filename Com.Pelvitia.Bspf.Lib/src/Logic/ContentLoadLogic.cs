/*
 * Returns one content entity: it looks in the local content cache first and, only when nothing
 * usable is cached and downloading is enabled, downloads it in real time. ContentId takes priority
 * over Code as the lookup key. If both are empty, no cache search is done. The cache search
 * returns the available entry for the current login and server with the latest DownloadedAt. The
 * download runs inside a state created by the realtime download-state manager, and an operation
 * log is written for a successful, unrestricted download. IsDownloadingEnabled starts from the
 * context's online flag but can be overwritten before Execute is called.
 */
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Cms.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Util;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib.Logic {

    /// <summary>
    /// バンドルコンテンツロードロジック.
    /// </summary>
    public class ContentLoadLogic : ContentSaveLogic {

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        /// <param name="context">コンテキスト</param>
        public ContentLoadLogic(IBspfContext context) : base(context) {

            // ダウンロード可能判定.
            this.IsDownloadingEnabled = context.IsOnline;
        }

        /// <summary>
        /// マテリアルコード.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// コンテンツ識別子
        /// </summary>
        public string ContentId { get; set; }

        /// <summary>
        /// ダウンロード可能判定.
        /// </summary>
        public bool IsDownloadingEnabled { get; set; }

        /// <summary>
        /// コンテンツをロードします.
        /// </summary>
        /// <returns>コンテンツ実体</returns>
        public async Task<Content> Execute() {

            // バンドルコンテンツキャッシュ管理のインターフェイスを取得
            IContentCacheManager cacheManager = this.Context.PersistenceManager.ContentCacheManager;

            // 検索条件設定
            Content searchCondition = new Content();

            // This stays empty when only Code is set, because the Code branch searches by Code and
            // never fills it.
            string contentUuid = string.Empty;
            // A null value here means a cache miss, which is what allows the download step. If the
            // download also yields nothing, null is returned to the caller.
            Content ret = null;

            // ダウンロード引数情報
            ContentDownloadingArgument dlArg = new ContentDownloadingArgument {
                ContentType = ContentType.Binary
            };

            // コンテンツIDが入っている場合
            if (!string.IsNullOrEmpty(this.ContentId)) {

                // ダウンロード用情報設定
                dlArg.ContentId = this.ContentId;

                // 検索条件設定
                contentUuid = ContentUtil.GetUuidOfContent(this.ContentId);
                // The cache is keyed by the UUID derived from ContentId, while dlArg keeps the raw
                // ContentId for the download request.
                searchCondition.ContentUuid = contentUuid;

                // 情報取得
                ret = cacheManager.SearchFromAvailable(searchCondition, this.Context.LoginInfo, this.Context.Server.Id).OrderByDescending(x => x.DownloadedAt).FirstOrDefault();

            } else if (!string.IsNullOrEmpty(this.Code)) {
                // マテリアルコードが入っている場合

                // ダウンロード用情報設定
                dlArg.Code = this.Code;

                // 検索条件設定
                searchCondition.Code = this.Code;

                // 情報取得
                ret = cacheManager.SearchFromAvailable(searchCondition, this.Context.LoginInfo, this.Context.Server.Id).OrderByDescending(x => x.DownloadedAt).FirstOrDefault();
            }

            // キャッシュ情報で検索がヒットしなかった、且つダウンロードが可能な場合
            if (ret == null && this.IsDownloadingEnabled) {

                // １回目の判定、ヒットしなかったらリアルタイムダウンロード

                // バンドルコンテンツをリアルタイムダウンロードする
                var downLoadState = this.Context.PersistenceManager.RealtimeDownloadStateManager.CreateFrom(
                        ContentUtil.GetUuidOfContent(this.ContentId), null, null);

                // Whatever the lambda returns becomes the result, so a null download result makes
                // Execute return null as well.
                ret = await this.Context.PersistenceManager.RealtimeDownloadStateManager.ExecuteWithDownloadState(
                            downLoadState, async () => {

                                // コンテンツダウンロード
                                Content retDownload = await Execute(dlArg, null);

                                // コンテンツ情報
                                if (retDownload != ret &&
                                    retDownload != null &&
                                    !retDownload.IsDownloadRestricted) {

                                    // ダウンロード完了の操作ログを登録
                                    LogEntityUtil.InsertOperationLogFromContent(
                                        retDownload,
                                        this.Context,
                                        UserOperationType.ContentDownloadComplete,
                                        this.LoginInfo,
                                        this.Server);
                                }

                                // The downloaded content is returned even when
                                // IsDownloadRestricted is set. In that case only the completion
                                // log is skipped.
                                return retDownload;
                            });

            }

            // ロードしたデータ、または取得できなかった場合NULLを返す
            return ret;
        }

    }
}
