/*
 * Handles the listContents action by checking that exactly one search condition (content ID/code
 * list, folder, or category) was sent, then listing contents from the CMS server, from the local
 * content cache, or from either depending on connectivity. Results from the server are matched
 * against the cache, so each item gets a status (not cached, cached, or cached but updated on the
 * server since download) and an expiry timestamp derived from its retention period. A cache-only
 * search builds the same result DTO shape from cached Content rows. An operation log entry is
 * written before any argument validation. The nested argument class splits each ID-or-code value
 * into numeric IDs and non-numeric codes by whether it parses as an int.
 */
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Cms.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity.Log;
using Com.Pelvitia.Bspf.Lib.Util;
using Newtonsoft.Json;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.HtmlApp
{

    public class HtmlAppListContentsActionProcessor : AbsHtmlAppActionProcessor
    {
        /// <summary>
        /// Action name this processor answers to.
        /// </summary>
        public override String Name
        {
            get
            {
                return "listContents";
            }
        }

        public override bool IsAsync
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Values written to ContentApiContentDto.Status: "0" means the item is not in the local
        /// cache, "1" means it is cached and not newer on the server, and "2" means the server copy
        /// was updated after the download.
        /// </summary>
        private const String ApiContentType_None = "0";
        private const String ApiContentType_NoUpdae = "1";
        private const String ApiContentType_Updated = "2";

        // NotInForContent
        public static readonly string[] NotInForContent = ContentType.CodesOfNotContent;
        private static readonly ILog Logger = LogManager.GetLogger(typeof (HtmlAppListContentsActionProcessor));

        public async override Task<IActionResponse> ExecuteAsync(String callbackId, String args)
        {
            // aa is the parsed request; its Argument holds the search conditions and may be null
            // when args carry none.
            var aa = PluginUtil.ParseCommandOption<HtmlAppListContentsArgs>(args);

            // Runs before the null and condition checks, so rejected requests are logged too, as
            // long as the log helper returns an entry.
            InsertOperationLog(Context, this.GetContentOfApplication(aa));

            if (null == aa.Argument)
            {
                return new BasicActionResponse<object>(aa)
                {
                    Status = new ActionResponseStatus()
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_INVALID_PARAMS,
                        Message = "search conditon required."
                    }
                };
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("検索条件");
                Logger.DebugFormat("    SearchType         = {0}", aa.Argument.SearchType);
                Logger.DebugFormat("    ContentIdCode      = {0}", aa.Argument.ContentIdCode);
                Logger.DebugFormat("    FolderIdCode       = {0}", aa.Argument.FolderIdCode);
                Logger.DebugFormat("    CategoryIdCode     = {0}", aa.Argument.CategoryIdCode);
            }

            // The content list counts as a condition whenever the array is non-empty, even if
            // every element is blank, e.g. [""] counts as one condition.
            bool hasContentIdCode = (aa.Argument.ContentIdCode != null
                                    && 0 < aa.Argument.ContentIdCode.Length);

            bool hasFolderIdCode = !String.IsNullOrWhiteSpace(aa.Argument.FolderIdCode);

            bool hasCategoryIdCode = !String.IsNullOrWhiteSpace(aa.Argument.CategoryIdCode);

            // Number of conditions supplied, from 0 to 3; only exactly 1 passes the two checks
            // below.
            int cntCondition = 0
                + (hasContentIdCode ? 1 : 0)
                + (hasFolderIdCode ? 1 : 0)
                + (hasCategoryIdCode ? 1 : 0);

            if (cntCondition == 0)
            {
                return new BasicActionResponse<object>(aa)
                {
                    Status = new ActionResponseStatus()
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_INVALID_PARAMS,
                        Message = "search conditon required."
                    }
                };
            }

            if (cntCondition != 1)
            {
                return new BasicActionResponse<object>(aa)
                {
                    Status = new ActionResponseStatus()
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_INVALID_PARAMS,
                        Message = "the combination of search conditon is incorrect."
                    }
                };
            }

            ContentApiListContentsResultDto contentApiListContentsResultDto = null;

            bool searchServer = true;

            int searchTypeValue = 0;

            // If the text does not parse, searchTypeValue stays 0. Both "abc" and "5" therefore
            // match no enum member and end in the default branch.
            Int32.TryParse(aa.Argument.SearchType, out searchTypeValue);

            SearchType searchType = (SearchType)searchTypeValue;

            switch (searchType)
            {
                // Here connectivity is tested with Context.IsOffline, while ServerOrDownloaded
                // below tests !Context.IsOnline.
                case SearchType.ServerOnly:
                    // オフラインの場合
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

                    // オンラインの場合、下で処理を行うのでbreak
                    break;

                // The cache result is final, so searchServer is cleared to skip the server block.
                case SearchType.DownloadedOnly:
                    // 配信検索
                    contentApiListContentsResultDto = SearchDownloadedOnly(aa);
                    searchServer = false;
                    break;

                // When online, searchServer stays true and the server block below runs.
                case SearchType.ServerOrDownloaded:
                    // オフラインの場合
                    if (!Context.IsOnline)
                    {
                        // 配信検索
                        contentApiListContentsResultDto = SearchDownloadedOnly(aa);
                        searchServer = false;
                    }

                    // オンラインの場合はサーバ検索を実行
                    break;

                default:
                    ActionResponseStatus status = new ActionResponseStatus();

                    status.Code = ActionResponseStatusCode.STATUS_CODE_FAILED_INVALID_PARAMS;
                    status.Message = "Invalid SearchType [" + aa.Argument.SearchType + "]";

                    BasicActionResponse<Object> res = new BasicActionResponse<Object>(aa);
                    res.Status = status;

                    return res;
            }

            if (searchServer)
            {
                try
                {
                    // サーバ検索
                    contentApiListContentsResultDto = await SearchServerOnly(aa);

                    //サーバエラー時
                    if (null != contentApiListContentsResultDto.Errors && 0 < contentApiListContentsResultDto.Errors.Count)
                    {

                        return new BasicActionResponse<object>(aa)
                        {
                            Status = new ActionResponseStatus()
                            {
                                Code = ActionResponseStatusCode.STATUS_CODE_FAILED_SERVER_ERROR,
                                Message = string.Format("{0}:{1}", contentApiListContentsResultDto.Errors[0].Code, contentApiListContentsResultDto.Errors[0].Message)
                            }
                        };
                    }
                }
                catch (BspfWebException e)
                {
                    //検索サーバにアクセスできない場合
                    return new BasicActionResponse<object>(aa)
                    {
                        Status = new ActionResponseStatus()
                        {
                            Code = ActionResponseStatusCode.STATUS_CODE_FAILED_SERVER_ERROR,
                            Message = e.Message
                        }
                    };
                }
            }

            // On success the DTO is returned as the action result, whether it came from the server
            // or from the cache.
            HtmlAppActionResponse<ContentApiListContentsResultDto> res1 = new HtmlAppActionResponse<ContentApiListContentsResultDto>(aa);
            res1.Result = contentApiListContentsResultDto;

            return res1;
        }

        /**
         * サーバ検索
         */
        protected async Task<ContentApiListContentsResultDto> SearchServerOnly (BasicActionArgument<HtmlAppListContentsArgs> aa)
        {
            // The server's ID-or-code values are sent as one space-separated string, e.g.
            // ["12","AB"] becomes "12 AB".
            ICmsInterface cmsInterface = Context.CreateCmsInterface(Context.Server);

            ContentApiListContentsResultDto contentApiListContentsResultDto = await cmsInterface.GetContents(
                Context.LoginInfo,
                aa.Argument.ContentIdCode != null ? String.Join(" ", aa.Argument.ContentIdCode) : null,
                aa.Argument.FolderIdCode,
                aa.Argument.CategoryIdCode);

            if (null != contentApiListContentsResultDto.Errors && 0 < contentApiListContentsResultDto.Errors.Count)
            {
                return contentApiListContentsResultDto;
            }

            // When Count is 0 the DTOs are returned as received, without escaping or status
            // assignment.
            if (0 < contentApiListContentsResultDto.Count)
            {
                
                // The cache is keyed by UUID, so each CMS content ID is converted the same way as
                // in the lookup loop below.
                List<string> uuids = new List<string>();

                foreach (ContentApiContentDto dto in contentApiListContentsResultDto.Contents)
                {
                    uuids.Add(ContentUtil.GetUuidOfContent(dto.ContentId.ToString()));
                }

                IContentCacheManager cm = Context.PersistenceManager.ContentCacheManager;

                IEnumerable<Content> cache = cm.SearchFromAvailable(null, Context.LoginInfo, Context.Server.Id);

                //キャッシュでフィルタしたものの中に存在するコンテンツをフィルタ
                IEnumerable<Content> result = cache
                    .Where(x => !NotInForContent.Contains(x.ContentType) && uuids.Contains(x.ContentUuid));

                // ToDictionary throws if two filtered cache entries share a ContentUuid. Cached
                // rows whose type is in NotInForContent are left out, so such items are reported
                // as status "0".
                Dictionary<string, Content> map = result
                    .OrderByDescending(x => x.DownloadedAt)
                    .ThenBy(x => x.ContentName)
                    .ThenByDescending(x => x.ContentUuid)
                    .ThenBy(x => x.ContentStatus)
                    .ToDictionary(p => p.ContentUuid);

                foreach (ContentApiContentDto dto in contentApiListContentsResultDto.Contents)
                {

                    // Line breaks are stripped so names stay on one line in the response.
                    dto.ContentName = EscapeName(dto.ContentName);
                    dto.FolderName = EscapeName(dto.FolderName);

                    String uuid = ContentUtil.GetUuidOfContent(dto.ContentId.ToString());

                    if (map.ContainsKey(uuid))
                    {
                        Content content = map[uuid];
                        // The status compares the cached download time with the server's UpdatedAt
                        // text. If either is missing or unparsable, the item counts as not
                        // updated.
                        if(IsUpdateContet(content.DownloadedAt, dto.UpdatedAt))
                        {
                            dto.Status = ApiContentType_Updated;
                        }
                        else
                        {
                            dto.Status = ApiContentType_NoUpdae;
                        }

                        // ContentAt stays null when the retention period is missing or unknown.
                        dto.ContentAt = GetContentAt(content.DownloadedAt, dto.RetentionPeriod);
                    }
                    else
                    {
                        dto.Status = ApiContentType_None;
                        dto.ContentAt = null;
                    }
                }
            }

            return contentApiListContentsResultDto;
        }

        /// <summary>
        /// Searches only the local cache for available content and returns a result shaped like the
        /// server's. Every item gets status "1", because no server timestamp is available to
        /// compare with.
        /// </summary>
        protected ContentApiListContentsResultDto SearchDownloadedOnly(BasicActionArgument<HtmlAppListContentsArgs> aa)
        {

            Logger.Debug("SearchDownloadedOnly");

            IContentCacheManager cacheMgr = Context.PersistenceManager.ContentCacheManager;

            // result is a lazy query; the filters below and both Count() and the foreach re-run it
            // on each enumeration.
            IEnumerable<Content> result = cacheMgr.SearchFromAvailable(null, Context.LoginInfo, Context.Server.Id);

            // フィルタ
            result = result
                .Where(x => !NotInForContent.Contains(x.ContentType))
                .OrderBy(x => x.ContentName)
                .ThenByDescending(x => x.ContentUuid);

            HtmlAppListContentsArgs arg = aa.Argument;

            if (arg != null)
            {
                List<String> folderUuids = new List<string>();

                // A numeric FolderIdCode is treated as a CMS folder ID and converted to a UUID. A
                // non-numeric one is looked up as a folder code in the cache and contributes a
                // UUID only if found.
                if (!String.IsNullOrWhiteSpace(arg.GetFolderId()))
                {
                    folderUuids.Add(ContentUtil.GetUuidOfFolder(arg.GetFolderId()));
                }

                if (!String.IsNullOrWhiteSpace(arg.GetFolderCode()))
                {
                    Content folder = cacheMgr.GetByCode(arg.GetFolderCode(), Context.LoginInfo, Context.Server.Id);
                    if (folder != null) folderUuids.Add(folder.ContentUuid);
                }

                // An item is kept if its ID matches a numeric entry, its code matches a
                // non-numeric entry, or its parent UUID is one of the folder UUIDs. CategoryIdCode
                // is not consulted, so a category-only request leaves every test false and yields
                // an empty list.
                result = result
                    .Where(c =>
                    {
                        if (arg.GetContentIds() != null)
                        {
                            foreach (var x in arg.GetContentIds())
                            {
                                if (c.ContentId == x) return true;
                            }
                        }

                        if (arg.GetContentCodes() != null)
                        {
                            foreach (var x in arg.GetContentCodes())
                            {
                                if (c.Code == x) return true;
                            }
                        }

                        if (folderUuids.Contains(c.ContentUuidParent)) return true;

                        return false;
                    });
            }

            Logger.Debug("result.Count() = " + result.Count());

            ContentApiListContentsResultDto resultDto = new ContentApiListContentsResultDto();

            // Count is set from the same filtered query that fills Contents, so the two agree.
            resultDto.Count = result.Count();

            IList<ContentApiContentDto> contents = new List<ContentApiContentDto>();
            foreach (Content content in result)
            {
                ContentApiContentDto dto = new ContentApiContentDto();

                dto.ContentName = EscapeName(content.ContentName);

                dto.ContentType = content.ContentType;

                dto.Status = ApiContentType_NoUpdae;

                // ContentId in the DTO is derived from the UUID, not copied from the raw field,
                // and is left unset when the raw field is null.
                if (content.ContentId != null)
                {
                    dto.ContentId = ContentUtil.GetIdInCmsAsLong(content.ContentUuid);
                }

                dto.ContentCode = content.Code;

                // Folder
                dto.FolderName = EscapeName(content.HierarchyPath);

                // Folder
                if (!String.IsNullOrWhiteSpace(content.ContentIdParent))
                {
                    dto.FolderId = ContentUtil.GetIdInCmsAsLong(content.ContentUuidParent);

                    Content folder = cacheMgr.GetContent(content.ContentUuidParent, Context.LoginInfo, Context.Server.Id);

                    if (folder != null)
                    {
                        dto.FolderCode = folder.Code;
                        dto.FolderName = EscapeName(folder.ContentName);
                    }
                }

                // Size
                dto.Size = content.SizeForStorage;

                contents.Add(dto);
            }

            resultDto.Contents = contents;

            return resultDto;
        }


        /// <summary>
        /// Computes the expiry time as download time plus the days of the retention period whose
        /// code is the number's text. For example, a period with Days 7 gives downloadedAt + 7
        /// days, formatted as eight date digits, a space and six time digits. Returns null if any
        /// input is missing or the code is unknown.
        /// </summary>
        public string GetContentAt(DateTime? downloadedAt,int? retentionPeriod)
        {
            if (downloadedAt == null || retentionPeriod == null)
            {
                return null;
            }

            RetentionPeriod period = RetentionPeriod.CodeOf(retentionPeriod.ToString());

            if (period == null || period.Days == null)
            {
                return null;
            }

            DateTime at = ((DateTime)downloadedAt).AddDays((int)period.Days);

            return at.ToString("yyyyMMdd HHmmss");
        }

        /// <summary>
        /// Returns true only when the server update time is strictly later than the download time.
        /// For example, download at 10:00:00 and "2024-01-01 10:05:00" gives true if they fall on
        /// the same day. A null or blank input, or text matching none of the formats, gives false,
        /// because any exception is caught.
        /// </summary>
        public bool IsUpdateContet(DateTime? downloadedAt, string updatedAt)
        {
            try
            {
                if (downloadedAt == null || String.IsNullOrWhiteSpace(updatedAt))
                {
                    return false;
                }

                //ダウンロード日時
                DateTime tmpDownloadedAt = (DateTime)downloadedAt;

                //CMS更新日時を日付にパース
                DateTime tmpUpdatedAt = DateTime.ParseExact(updatedAt, new string[] { "MM/dd/yyyy HH:mm:ss", "MM-dd-yyyy HH:mm:ss", "yyyy/MM/dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss", "yyyy/MM/ddTHH:mm:sszzz", "yyyy-MM-ddTHH:mm:sszzz" }, null, System.Globalization.DateTimeStyles.None);

                //ダウンロード日時よりCMS更新日時が大きい場合は更新あり
                return tmpDownloadedAt < tmpUpdatedAt;

            }
            catch (Exception)
            {
                return false;
            }
        }

        /**
         * 操作ログのデータを作成して、DB に登録する。
         *
         * @param IBspfContext context コンテキスト
         * @param Content content コンテンツのインスタンスかnull
         */
        protected virtual void InsertOperationLog(IBspfContext context, Content content)
        {
            // The entry is built from Context, not from the context parameter. A null result means
            // nothing was recorded, and the info log is skipped.
            OperationLog log = LogEntityUtil.InsertOperationLogFromContent(content, Context, UserOperationType.ContentSearchApi);
            if (log == null) return;

            // A null content is logged as "N/A" for both name and UUID.
            string name = content == null ? "N/A" : content.ContentName;
            string uuid = content == null ? "N/A" : content.ContentUuid;

            Logger.InfoFormat("Insert operation log (ID: {0}, OP: {1}, Page: {2}, UUID: {3}, Name: {4})", log.Id, log.OperationCodeAlias, log.TargetTypeAlias, uuid, name);
        }

        /**
		 * 改行を除去する。
		 *
		 * @param name
		 * @return
		 */
        protected string EscapeName(String name)
        {
            // Null, empty, or whitespace-only names are returned unchanged. Otherwise CR and LF
            // are removed, e.g. "A\r\nB" becomes "AB".
            if (String.IsNullOrWhiteSpace(name)) return name;

            // 改行を除去する。
            return name.Replace("\r", "").Replace("\n", "");
        }

        /// <summary>
        /// Request body for listContents, mapped from camelCase JSON names through the DataMember
        /// attributes.
        /// </summary>
        [DataContract]
        public class HtmlAppListContentsArgs
        {
            /// <summary>
            /// 配信検索の条件。
            ///&lt;ul&gt;
            /// &lt;li&gt;1 : サーバ検索のみ行う&lt;/li&gt;
            /// &lt;li&gt;2 : 配信検索のみ行う&lt;/li&gt;
            /// &lt;li&gt;3 : オンライン時はサーバ検索、オフライン時は配信検索を行う&lt;/li&gt;
            ///&lt;/ul&gt;
            /// </summary>
            [DataMember(Name = "searchType")]
            public String SearchType { get; set; }


            /// <summary>
            ///検索条件のひとつ。
            ///&lt;br&gt;
            ///コンテンツ（クイックマニュアル）指定。
            ///&lt;br&gt;
            ///複数指定可能。
            ///&lt;br&gt;
            ///&lt;br&gt;
            ///※3つの検索条件(ContentIdCode, FolderIdCode, CategoryIdCode)のうち、いずれか1つが必要である。
            /// </summary>
            [DataMember(Name = "contentIdCode")]
            public String[] ContentIdCode { get; set; }

            /// <summary>
            ///検索条件のひとつ。
            ///&lt;br&gt;
            ///フォルダ（クイックマニュアルと同列に存在する） 指定。
            ///&lt;br&gt;
            ///単数のみ指定可能。
            ///&lt;br&gt;
            ///&lt;br&gt;
            ///※3つの検索条件(ContentIdCode, FolderIdCode, CategoryIdCode)のうち、いずれか1つが必要である。
            /// </summary>
            [DataMember(Name = "folderIdCode")]
            public String FolderIdCode { get; set; }


            /// <summary>
            ///検索条件のひとつ。
            ///&lt;br&gt;
            ///カテゴリ(マスタ管理で管理されている分類情報種別のうちアプリで用いられる情報種別) 指定。
            ///&lt;br&gt;
            ///単数のみ指定可能。
            ///&lt;br&gt;
            ///&lt;br&gt;
            ///※3つの検索条件(ContentIdCode, FolderIdCode, CategoryIdCode)のうち、いずれか1つが必要である。
            /// </summary>
            [DataMember(Name = "categoryIdCode")]
            public String CategoryIdCode { get; set; }


            /// <summary>
            /// A FolderIdCode that parses as an int (e.g. "123") is a folder ID; anything else
            /// (e.g. "F01") is a folder code. GetFolderCode is the exact complement, so exactly one
            /// of the two is non-null when a value is set.
            /// </summary>
            public String GetFolderId()
            {
                if (this.IsNumeric(FolderIdCode))
                {
                    return FolderIdCode;
                }
                return null;
            }

            public String GetFolderCode()
            {
                if (!this.IsNumeric(FolderIdCode))
                {
                    return FolderIdCode;
                }
                return null;
            }

            /// <summary>
            /// Returns the numeric entries of ContentIdCode. GetContentCodes returns the
            /// non-numeric ones. Blank entries appear in neither, e.g. ["12", "", "AB"] gives IDs
            /// ["12"] and codes ["AB"].
            /// </summary>
            public String[] GetContentIds()
            {
                if (this.ContentIdCode == null)
                {
                    return null;
                }

                String[] array = Array.FindAll(this.ContentIdCode, s => { return !String.IsNullOrWhiteSpace(s) && this.IsNumeric(s); });

                return array;
            }

            public String[] GetContentCodes()
            {
                if (this.ContentIdCode == null)
                {
                    return null;
                }

                String[] array = Array.FindAll(this.ContentIdCode, s => { return !String.IsNullOrWhiteSpace(s) && !this.IsNumeric(s); });

                return array;
            }

            /// <summary>
            /// int.TryParse accepts a leading sign and surrounding whitespace, so "-5" counts as
            /// numeric. A value beyond int range, such as "99999999999", counts as a code.
            /// </summary>
            private bool IsNumeric(String s)
            {
                int num;
                return int.TryParse(s, out num);
            }

        }

        /// <summary>
        /// Numeric values of the SearchType argument. Any other value, including 0 from a failed
        /// parse, is rejected as invalid.
        /// </summary>
        enum SearchType
        {
            ServerOnly = 1,
            DownloadedOnly = 2,
            ServerOrDownloaded = 3
        }
    }
}
