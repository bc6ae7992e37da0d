/*
 * Answers the Cordova action checkDownloading. Given either one content or folder ID, or a list of
 * numeric cache keys, it reports the item counts and total size a download would involve, and
 * whether that size reaches the configured alert threshold so the caller should ask for
 * confirmation. ExecuteAsync validates the JSON arguments and dispatches: a list of IDs goes to
 * ProcessIds, a non-folder content ID goes to ProcessSingleContent, and a folder ID is counted on
 * the server directly. Cached content that needs no server connection is answered locally, while
 * the other paths need the device to be online and query the CMS interface. Failures come back as
 * a status code and message in place of a result.
 */
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Cms.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Util;
using Com.Velvitia.Lib.Common.Util;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Main
{
    /// <summary>
    /// Cordovaメソッド(action)「checkDownloading」を処理するクラスです。
    /// </summary>
    public class ActionCheckDownloadingProcessor : AbsActionProcessor
    {
        /// <summary>
        /// ロガー。
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(ActionDownloadContentProcessor));

        /// <summary>
        /// Cordovaメソッド(action)名。
        /// </summary>
        public override string Name { get { return "checkDownloading"; } }

        /// <summary>
        /// 処理を実行します。
        /// </summary>
        /// <param name="callbackId">cordova.execの第一引数(通知用ID)</param>
        /// <param name="args">cordova.execの第四引数(JSONの[引数1, ...]形式"パラメーター値"文字列)</param>
        /// <returns>実行結果</returns>
        public override async Task<IActionResponse> ExecuteAsync(string callbackId, string args)
        {
            // JSON引数を解析
            var aa = PluginUtil.ParseCommandOption<CheckDownloadingArgument>(args);
            // Either contentId or a non-empty ids list must be present; if both are given,
            // contentId takes precedence and ids is ignored.
            if (aa.Argument == null || (string.IsNullOrEmpty(aa.Argument.ContentId) && (aa.Argument.Ids == null || aa.Argument.Ids.Count <= 0)))
            {
                return new BasicActionResponse<object>(aa)
                {
                    Status = new ActionResponseStatus()
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_INVALID_PARAMS,
                        Message = "contentId or ids is required."
                    }
                };
            }

            var cidInCms = aa.Argument.ContentId;
            if (string.IsNullOrEmpty(cidInCms))
            {
                // The ids path does its own offline check, because it returns before the offline
                // check further down this method.
                return await this.ProcessIds(aa);
            }

            // A missing or unknown type code gives null and is treated as Binary, so only an
            // explicit folder code takes the folder path.
            ContentType type = ContentType.CodeOf(aa.Argument.Type);
            if (type == null)
            {
                type = ContentType.Binary;
            }

            // キャッシュからコンテンツ状態を取得
            var uuid = (type == ContentType.Folder) ? ContentUtil.GetUuidOfFolder(cidInCms) : ContentUtil.GetUuidOfContent(cidInCms);
            // The UUID was derived with the folder or content variant according to the type, and
            // is looked up among available cache entries; only the first match is used.
            var cc = Context.PersistenceManager.ContentCacheManager;
            var query = new Content() { ContentUuid = uuid };
            var c = cc.SearchFromAvailable(query).FirstOrDefault();
            // A cached non-folder item whose state needs no server contact is answered with null
            // lists and no confirmation; a cached folder never takes this shortcut and falls
            // through to the server count.
            if (c != null && !c.IsFolder && !ContentUtil.IsServerConnectionRequired(Context, c, true))
            {
                // サーバーアクセス不要、サイズなしの結果を返す
                var result = new CountOfItemsDto((IList<Content>)null, (IList<Content>)null);
                return new BasicActionResponse<CheckDownloadingResult>(aa)
                {
                    Result = new CheckDownloadingResult(result) { ShouldConfirm = false }
                };
            }
            // Every branch past this point queries the server, so being offline is reported as a
            // bad gateway.
            if (Context.IsOffline)
            {
                return new BasicActionResponse<object>(aa)
                {
                    Status = new ActionResponseStatus()
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_BAD_GATEWAY,
                        Message = "Offline."
                    }
                };
            }
            var ci = Context.CreateCmsInterface();

            // Non-folder content goes through the per-item checks for an ongoing download and for
            // its server status.
            if (type != ContentType.Folder)
            {
                return await this.ProcessSingleContent(aa, cidInCms);
            }

            // フォルダ
            CountOfItemsRequest request = new CountOfItemsRequest() { FolderId = cidInCms };
            // Folder totals come straight from the server's count-of-items call; folders get no
            // download-in-progress or server-status check here.
            var counts = await ci.GetCountOfItemsDto(request);

            // The total is divided by 1024 and compared with the KB setting using >=, so a total
            // that equals the threshold, e.g. 2048 KB against a setting of 2048, already requires
            // confirmation.
            var folderResult = new CheckDownloadingResult(counts)
            {
                // 閾値以上の場合に確認要
                ShouldConfirm = counts.AmountTotal / 1024L >= Context.Settings.SizeAlertDownloadingKB
            };
            return new BasicActionResponse<CheckDownloadingResult>(aa)
            {
                Result = folderResult
            };
        }

        /// <summary>
        /// 任意のコンテンツの状態検査を処理。
        /// </summary>
        /// <param name="aa">引数</param>
        /// <param name="cidInCms">コンテンツID</param>
        /// <returns>結果</returns>
        private async Task<IActionResponse> ProcessSingleContent(BasicActionArgument<CheckDownloadingArgument> aa, string cidInCms)
        {
            // Unless the caller set isIgnoreDownloading, an item already being downloaded is
            // rejected as a failed precondition; the UUID here comes from GetUuid, not from the
            // folder or content variants used in ExecuteAsync.
            if (!aa.Argument.IsIgnoreDownloading && Context.PersistenceManager.RealtimeDownloadStateManager.IsDownloading(ContentUtil.GetUuid(cidInCms)))
            {
                return new BasicActionResponse<object>(aa)
                {
                    Status = new ActionResponseStatus()
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_PRECONDITION_FAILED,
                        Message = "Already downlading."
                    }
                };
            }

            // The offline check was already done by ExecuteAsync before it called this method;
            // nothing here repeats it.
            var ci = Context.CreateCmsInterface();
            // The server is asked for the current record of one content that is built only from
            // its UUID, and an empty answer means the server does not know it.
            IList<Content> cs = await ci.GetNewArrivals(new Content[] { new Content() { ContentUuid = ContentUtil.GetUuid(cidInCms) } });
            if (cs.Count <= 0)
            {
                return new BasicActionResponse<object>(aa)
                {
                    Status = new ActionResponseStatus()
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_NOT_FOUND,
                        Message = "Not found on the server."
                    }
                };
            }
            // Only the first returned record is inspected: status 422 means the server is still
            // archiving it, and a deleted status is reported as not found.
            var c = cs[0];
            var status = c.ContentStatusAsContentStatus;
            if (status == ContentStatus.UnprocessableEntity /* 422 */)
            {
                return new BasicActionResponse<object>(aa)
                {
                    Status = new ActionResponseStatus()
                    {
                        Code = ActionResponseStatusCode.UNPROCESSABLE_ENTITY,
                        Message = "Archiving on the server."
                    }
                };
            }
            else if (ContentStatus.IsContentDeletedOnServer(status))
            {
                return new BasicActionResponse<object>(aa)
                {
                    Status = new ActionResponseStatus()
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_NOT_FOUND,
                        Message = "Deleted on the server."
                    }
                };
            }

            // Counts and sizes come from the server records just fetched, not from the cache.
            var riset = new CountOfItemsDto(cs, (IList<Content>)null);

            var result = new CheckDownloadingResult(riset)
            {
                // 閾値以上の場合に確認要
                ShouldConfirm = riset.AmountTotal / 1024L >= Context.Settings.SizeAlertDownloadingKB
            };
            return new BasicActionResponse<CheckDownloadingResult>(aa)
            {
                Result = result
            };
        }

        /// <summary>
        /// 任意のコンテンツの状態検査を処理。
        /// </summary>
        /// <param name="aa">引数</param>
        /// <returns>結果</returns>
        private async Task<IActionResponse> ProcessIds(BasicActionArgument<CheckDownloadingArgument> aa)
        {
            // This check is needed here because ExecuteAsync routes ID lists to this method before
            // its own offline check.
            if (Context.IsOffline)
            {
                return new BasicActionResponse<object>(aa)
                {
                    Status = new ActionResponseStatus()
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_BAD_GATEWAY,
                        Message = "Offline."
                    }
                };
            }

            // IDs arrive as strings, and any that do not parse as int are dropped without an
            // error, e.g. ["12", "x", "7"] becomes [12, 7].
            var ids = new List<int>(aa.Argument.Ids.Count);
            foreach (var id in aa.Argument.Ids)
            {
                int i;
                if (int.TryParse(id, out i))
                {
                    ids.Add(i);
                }
            }
            // The parsed keys select cache entries, and the current server state for all of them
            // is then fetched in one call.
            var contents = Context.PersistenceManager.ContentCacheManager.GetByKeys(ids).ToArray();
            var columns = await Context.CreateCmsInterface().GetNewArrivals(contents);

            // サーバー未登録・削除済のコンテンツがある場合はエラー
            if (columns.Where(c => !ContentStatus.IsContentAvailableOnServer(c.ContentStatusAsContentStatus)).Count() > 0)
            {
                // When more than one record came back, a single unavailable item fails the whole
                // request with one combined message that does not say which item failed.
                if (columns.Count > 1)
                {
                    return new BasicActionResponse<object>(aa)
                    {
                        Status = new ActionResponseStatus()
                        {
                            Code = ActionResponseStatusCode.UNPROCESSABLE_ENTITY,
                            Message = "Deleted or archiving on the server."
                        }
                    };
                }
                // Here exactly one record came back, and its status picks the message as in
                // ProcessSingleContent; an unavailable status that is neither 422 nor deleted
                // falls through to a normal result.
                var c = columns[0];
                var status = c.ContentStatusAsContentStatus;
                if (status == ContentStatus.UnprocessableEntity /* 422 */)
                {
                    return new BasicActionResponse<object>(aa)
                    {
                        Status = new ActionResponseStatus()
                        {
                            Code = ActionResponseStatusCode.UNPROCESSABLE_ENTITY,
                            Message = "Archiving on the server."
                        }
                    };
                }
                else if (ContentStatus.IsContentDeletedOnServer(status))
                {
                    return new BasicActionResponse<object>(aa)
                    {
                        Status = new ActionResponseStatus()
                        {
                            Code = ActionResponseStatusCode.STATUS_CODE_FAILED_NOT_FOUND,
                            Message = "Deleted on the server."
                        }
                    };
                }
            }

            // If the server returned no records, no error is raised and the result is built from
            // the empty list.
            var riset = new CountOfItemsDto(columns, (IList<Content>)null);

            // Confirmation uses the same KB threshold rule as the folder and single-content paths.
            var result = new CheckDownloadingResult(riset)
            {
                // 閾値以上の場合に確認要
                ShouldConfirm = riset.AmountTotal / 1024L >= Context.Settings.SizeAlertDownloadingKB
            };
            return new BasicActionResponse<CheckDownloadingResult>(aa)
            {
                Result = result
            };
        }

        /// <summary>
        /// 引数クラス。
        /// </summary>
        [DataContract]
        internal class CheckDownloadingArgument : ActionDownloadContentProcessor.DownloadContentArgument
        {
            /// <summary>
            /// ID文字列の配列。
            /// </summary>
            [DataMember(Name = "ids")]
            public IList<string> Ids { get; set; }

            /// <summary>
            /// 可否を検査しないですぐに返すかどうか。
            /// </summary>
            [DataMember(Name = "isIgnoreDownloading")]
            public bool IsIgnoreDownloading { get; set; }
        }

        /// <summary>
        /// 処理結果を格納するクラス。
        /// </summary>
        [DataContract]
        internal class CheckDownloadingResult : CountOfItemsDto
        {
            /// <summary>
            /// 確認の必要有無。
            /// </summary>
            [DataMember(Name = "shouldConfirm")]
            public bool ShouldConfirm { get; set; }

            /// <summary>
            /// フォーマット済み総容量文字列。
            /// </summary>
            [DataMember(Name = "amountTotalFormatted")]
            public string AmountTotalFormatted { get { return NumberUtil.GetFormatSizeString(this.AmountTotal); } private set { } }

            /// <summary>
            /// 元の結果値のプロパティをコピーして初期化。
            /// </summary>
            /// <param name="src">src</param>
            public CheckDownloadingResult(CountOfItemsDto src) : base((IList<Content>)null, (IList<Content>)null)
            {
                // The base is first built with null lists, then property values are copied by
                // reflection so that the counts and total already computed for src appear in this
                // result, which AmountTotalFormatted then formats.
                ReflectionUtil.CopyProperties(this, src);
            }
        }
    }
}
