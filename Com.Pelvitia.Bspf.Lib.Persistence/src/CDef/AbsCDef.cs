/*
 * Defines fixed sets of coded values, each a class whose static instances register themselves by
 * code in a map of their own, so a code string turns back into the one shared instance. Lookups go
 * through AbsCDef.CodeOf, which yields null for null, empty or unknown codes, and because each
 * code is held by one instance, callers compare values by reference. Several classes add a flag
 * per value, helper predicates or code lists that group values, and OperationTargetType maps
 * content types onto operation targets.
 */
using System.Collections.Generic;

namespace Com.Pelvitia.Bspf.Lib.Persistence.CDef
{
    /// <summary>
    /// aframework cdef
    /// </summary>
    public interface IClassificationDefinition
    {}

    /// <summary>
    /// Code is the key each subclass's CodeOf matches on and Alias is display text; both setters
    /// are protected, so values stay fixed unless a subclass changes them.
    /// </summary>
    public abstract class AbsCDef: IClassificationDefinition
    {
        public string Code { get; protected set; }
        public string Alias { get; protected set; }

        /// <summary>
        /// The base constructor does not register anything; each subclass constructor adds the
        /// instance to that subclass's own map.
        /// </summary>
        protected AbsCDef(string code, string alias)
        {
            Code = code;
            Alias = alias;
        }

        /// <summary>
        /// Returns the alias, so logging or joining an instance into a string shows display text,
        /// not the code used for lookup.
        /// </summary>
        public override string ToString()
        {
            return Alias;
        }

        /// <summary>
        /// Shared lookup behind every CodeOf. Null or empty input returns null without touching the
        /// map; otherwise the match is exact and case-sensitive under the dictionary's default
        /// comparer, and a miss also returns null, so callers must handle null for any unmatched
        /// code.
        /// </summary>
        public static T CodeOf<T>(string c, IDictionary<string, T> map) where T : AbsCDef
        {
            if (string.IsNullOrEmpty(c))
            {
                return null;
            }
            T x;
            return map.TryGetValue(c, out x) ? x : null;
        }
    }

    public class ContentType : AbsCDef
    {
        /// <summary>
        /// Must stay above the instances: static initializers run in text order and each
        /// constructor writes into this map, so moving it below them leaves it null when they
        /// register. Codes must be unique within a class, because a second instance with the same
        /// code replaces the first in the map.
        /// </summary>
        protected static readonly Dictionary<string, ContentType> CodeMap = new Dictionary<string, ContentType>();
        public static readonly ContentType Folder = new ContentType("000", "Folder");
        public static readonly ContentType TopPage = new ContentType("001", "TopPage");
        public static readonly ContentType ServerCommonMaterials = new ContentType("101", "ServerCommonMaterials");
        public static readonly ContentType Binary = new ContentType("200", "Binary");
        public static readonly ContentType File = new ContentType("201", "File");
        public static readonly ContentType URLLink = new ContentType("202", "URLLink");
        public static readonly ContentType HTMLApplication= new ContentType("203", "HTMLApplication");
        public static readonly ContentType ApplicationURL = new ContentType("204", "ApplicationURL");
        public static readonly ContentType ApplicationNative = new ContentType("205", "ApplicationNative");
        public static readonly ContentType NewArrivalList = new ContentType("301", "NewArrivalList");
        public static readonly ContentType MessageJson = new ContentType("330", "MessageJson");
        public static readonly ContentType MessageList = new ContentType("331", "MessageList");
        public static readonly ContentType Message = new ContentType("332", "Message");

        /// <summary>
        /// These lists read Code from the instances above, so they too must come after them; Binary
        /// through ApplicationNative are the codes IsContent accepts.
        /// </summary>
        public static readonly string[] CodesOfContent = {Binary.Code, File.Code, URLLink.Code, HTMLApplication.Code, ApplicationURL.Code, ApplicationNative.Code};
        /// <summary>
        /// Together with the content list this covers all thirteen ContentType values declared
        /// here, so every registered type falls in exactly one of the two lists.
        /// </summary>
        public static readonly string[] CodesOfNotContent = {Folder.Code, TopPage.Code, ServerCommonMaterials.Code, NewArrivalList.Code, MessageList.Code, Message.Code, MessageJson.Code};
        public static readonly string[] CodesOfTopPageElement = {TopPage.Code, ServerCommonMaterials.Code, NewArrivalList.Code, MessageJson.Code};

        /// <summary>
        /// Registering in the constructor means declaring a new static instance is enough to make
        /// its code found by CodeOf.
        /// </summary>
        protected ContentType(string code, string alias) : base(code, alias)
        {
            CodeMap[code] = this;
        }

        public static ContentType CodeOf(string c)
        {
            // Passes this class's own map to the shared lookup and, unlike several classes below,
            // leaves the case of the input unchanged.
            return CodeOf(c, CodeMap);
        }

        public static bool IsFolder(ContentType t)
        {
            // Compares by reference against four values, so null or any other type gives false;
            // ServerCommonMaterials and MessageJson are not folders here even though they are top
            // page elements.
            return t == Folder || t == TopPage || t == NewArrivalList || t == MessageList;
        }

        public static bool IsContent(ContentType t)
        {
            if (t == null)
            {
                return false;
            }
            // Matches on code rather than reference, so any ContentType carrying one of the six
            // content codes counts.
            return System.Linq.Enumerable.Contains(CodesOfContent, t.Code);
        }
        /// <summary>
        /// Null gives false; otherwise the code is checked against the top page list, so Folder
        /// gives false while NewArrivalList gives true.
        /// </summary>
        public static bool IsTopPageElement(ContentType t)
        {
            if (t == null)
            {
                return false;
            }
            return System.Linq.Enumerable.Contains(CodesOfTopPageElement, t.Code);
        }
        /// <summary>
        /// Leaves only Folder and MessageList: TopPage and NewArrivalList pass IsFolder but are
        /// also top page elements, so both give false.
        /// </summary>
        public static bool IsFolderPure(ContentType ct)
        {
            return IsFolder(ct) && !IsTopPageElement(ct);
        }
    }

    public class ContentStatus : AbsCDef
    {
        protected static readonly Dictionary<string, ContentStatus> CodeMap = new Dictionary<string, ContentStatus>();
        public static readonly ContentStatus NotDownloaded = new ContentStatus("0", "未 DL");
        public static readonly ContentStatus Downloading = new ContentStatus("1", "DL 中");
        public static readonly ContentStatus Downloaded = new ContentStatus("11", "DL 済");
        public static readonly ContentStatus Updatable = new ContentStatus("12", "更新あり");
        public static readonly ContentStatus Deleted = new ContentStatus("91", "サーバ上で削除済");
        public static readonly ContentStatus OK = new ContentStatus("200", "OK");
        public static readonly ContentStatus NotFound = new ContentStatus("404", "サーバ上で削除済み");
        public static readonly ContentStatus UnprocessableEntity = new ContentStatus("422", "サーバ上でアーカイブ中");

        protected ContentStatus(string code, string alias, bool exist = true) : base(code, alias)
        {
            CodeMap[code] = this;
        }

        public static ContentStatus CodeOf(string c)
        {
            return CodeOf(c, CodeMap);
        }
        /// <summary>
        /// True for every value other than UnprocessableEntity, Deleted and NotFound, null
        /// included, since null matches none of them; for example Updatable gives true and NotFound
        /// gives false.
        /// </summary>
        public static bool IsContentAvailableOnServer(ContentStatus stat)
        {
            return stat != UnprocessableEntity && !IsContentDeletedOnServer(stat);
        }

        public static bool IsContentDeletedOnServer(ContentStatus stat)
        {
            // Deleted and NotFound both count as removed from the server, so callers need not test
            // either one on its own.
            return stat == Deleted || stat == NotFound;
        }
    }

    public class ViewType : AbsCDef
    {
        /// <summary>
        /// Each class keeps its own map, so the same code string, such as "0", names different
        /// values in ViewType, ProcessState and the others without clashing.
        /// </summary>
        protected static readonly Dictionary<string, ViewType> CodeMap = new Dictionary<string, ViewType>();
        public static readonly ViewType NotSpecified = new ViewType("0", "未指定");
        public static readonly ViewType InternalOnly = new ViewType("1", "内部ビューアのみ");
        public static readonly ViewType ExternalOnly = new ViewType("2", "外部ビューアのみ");
        public static readonly ViewType Selectable = new ViewType("255", "選択可能");

        protected ViewType(string code, string alias) : base(code, alias)
        {
            CodeMap[code] = this;
        }

        public static ViewType CodeOf(string c)
        {
            return CodeOf(c, CodeMap);
        }
    }

    public class ProcessState : AbsCDef
    {
        protected static readonly Dictionary<string, ProcessState> CodeMap = new Dictionary<string, ProcessState>();
        /// <summary>
        /// Codes skip from 3 to 9, so a string such as "4" returns null from CodeOf.
        /// </summary>
        public static readonly ProcessState NotStarted = new ProcessState("0", "未処理");
        public static readonly ProcessState Pending = new ProcessState("1", "待機中");
        public static readonly ProcessState Running = new ProcessState("2", "実行中");
        public static readonly ProcessState Pause = new ProcessState("3", "一時停止");
        public static readonly ProcessState Finished = new ProcessState("9", "処理済");

        /// <summary>
        /// Running is in the remaining list but in neither the cancelable nor the deletable one,
        /// and Finished is the only deletable state.
        /// </summary>
        public static readonly string[] CancelableCodeList = {NotStarted.Code, Pending.Code, Pause.Code};
        public static readonly string[] DeletableCodeList = {Finished.Code};
        public static readonly string[] RemainCodeList = {NotStarted.Code, Pending.Code, Pause.Code, Running.Code};

        protected ProcessState(string code, string alias) : base(code, alias)
        {
            CodeMap[code] = this;
        }

        public static ProcessState CodeOf(string c)
        {
            return CodeOf(c, CodeMap);
        }
    }

    public class DownloadResult : AbsCDef
    {
        /// <summary>
        /// Set from the constructor flag, which defaults to true; only Running, Complete and Cancel
        /// pass false, so every other result reports a failure.
        /// </summary>
        public bool Failure { get; protected set; }

        /// <summary>
        /// Declared before the instances for the same initialization-order reason as in
        /// ContentType.
        /// </summary>
        protected static readonly Dictionary<string, DownloadResult> CodeMap = new Dictionary<string, DownloadResult>();
        public static readonly DownloadResult Running = new DownloadResult("0", "実行中", false);
        public static readonly DownloadResult Complete = new DownloadResult("1", "成功", false);
        public static readonly DownloadResult Cancel = new DownloadResult("2", "キャンセル", false);

        public static readonly DownloadResult ErrorUnknown = new DownloadResult("10", "失敗(予期しないエラー)");
        public static readonly DownloadResult ErrorIO = new DownloadResult("11", "失敗(ダウンロードエラー)");
        public static readonly DownloadResult ErrorFormat = new DownloadResult("12", "失敗(コンテンツ欠損)");
        public static readonly DownloadResult ErrorForceCancel = new DownloadResult("13", "失敗(アプリ強制終了)");
        /// <summary>
        /// Counts as a failure like ErrorAll, so a check on Failure alone cannot tell a partial
        /// result from a total one.
        /// </summary>
        public static readonly DownloadResult ErrorPartial = new DownloadResult("14", "一部失敗");
        public static readonly DownloadResult ErrorAll = new DownloadResult("15", "失敗");
        public static readonly DownloadResult ErrorProcessing = new DownloadResult("102", "ファイルの生成中");
        public static readonly DownloadResult Error404 = new DownloadResult("404", "失敗(コンテンツなし)");

        protected DownloadResult(string code, string alias, bool failure = true) : base(code, alias)
        {
            Failure = failure;
            CodeMap[code] = this;
        }

        public static DownloadResult CodeOf(string c)
        {
            return CodeOf(c, CodeMap);
        }
    }

    public class ReadyState : AbsCDef
    {
        protected static readonly Dictionary<string, ReadyState> CodeMap = new Dictionary<string, ReadyState>();
        /// <summary>
        /// Codes are lowercase words and CodeOf keeps the case, so "complete" finds Complete while
        /// "Complete" returns null.
        /// </summary>
        public static readonly ReadyState Loading = new ReadyState("loading", "Loading");
        public static readonly ReadyState Interactive = new ReadyState("interactive", "Interactive");
        public static readonly ReadyState Complete = new ReadyState("complete", "Complete");

        protected ReadyState(string code, string alias) : base(code, alias)
        {
            CodeMap[code] = this;
        }

        public static ReadyState CodeOf(string c)
        {
            return CodeOf(c, CodeMap);
        }
    }

    public class DownloadType : AbsCDef
    {
        protected static readonly Dictionary<string, DownloadType> CodeMap = new Dictionary<string, DownloadType>();
        /// <summary>
        /// Codes start at 1 here, so "0" returns null from CodeOf.
        /// </summary>
        public static readonly DownloadType AllInSite = new DownloadType("1", "サイト一括");
        public static readonly DownloadType Folder = new DownloadType("2", "フォルダ");
        public static readonly DownloadType Content = new DownloadType("3", "コンテンツ個別");
        public static readonly DownloadType Update = new DownloadType("4", "一括更新");

        protected DownloadType(string code, string alias) : base(code, alias)
        {
            CodeMap[code] = this;
        }

        public static DownloadType CodeOf(string c)
        {
            return CodeOf(c, CodeMap);
        }
    }

    public class OperationType : AbsCDef
    {
        protected static readonly Dictionary<string, OperationType> CodeMap = new Dictionary<string, OperationType>();
        /// <summary>
        /// Codes are upper-case, matching what CodeOf produces after it upper-cases its input.
        /// </summary>
        public static readonly OperationType Select = new OperationType("SELECT", "選択");
        public static readonly OperationType Update = new OperationType("UPDATE", "更新");
        public static readonly OperationType Insert = new OperationType("INSERT", "追加");
        public static readonly OperationType Delete = new OperationType("DELETE", "削除");
        public static readonly OperationType Statistics = new OperationType("STATISTICS", "統計");
        public static readonly OperationType Cancel = new OperationType("CANCEL", "キャンセル");

        protected OperationType(string code, string alias) : base(code, alias)
        {
            CodeMap[code] = this;
        }

        public static OperationType CodeOf(string c)
        {
            // Input is upper-cased before lookup, so "select" and "Select" both find Select; null
            // is checked first because ToUpper cannot be called on it.
            return c == null ? null : CodeOf(c.ToUpper(), CodeMap);
        }
    }

    public class ContextSwitchType : AbsCDef
    {
        protected static readonly Dictionary<string, ContextSwitchType> CodeMap = new Dictionary<string, ContextSwitchType>();
        public static readonly ContextSwitchType NotUse = new ContextSwitchType("0", "未使用");
        public static readonly ContextSwitchType UseConvenience = new ContextSwitchType("1", "利便性モード");
        public static readonly ContextSwitchType UseSafety = new ContextSwitchType("2", "安全性モード");

        protected ContextSwitchType(string code, string alias) : base(code, alias)
        {
            CodeMap[code] = this;
        }

        public static ContextSwitchType CodeOf(string c)
        {
            // Upper-casing leaves these digit codes unchanged, and any code other than 0, 1 or 2
            // returns null.
            return c == null ? null : CodeOf(c.ToUpper(), CodeMap);
        }
    }

    public class NfcAuthType : AbsCDef
    {
        protected static readonly Dictionary<string, NfcAuthType> CodeMap = new Dictionary<string, NfcAuthType>();
        public static readonly NfcAuthType NotUse = new NfcAuthType("0", "未使用", false);
        public static readonly NfcAuthType NfcOnly = new NfcAuthType("1", "NFC認証のみ");
        public static readonly NfcAuthType NfcAndShortPassword = new NfcAuthType("2", "NFC認証＋短縮PW");
        public static readonly NfcAuthType NfcAndPassword = new NfcAuthType("3", "NFC認証＋PW");
        public static readonly NfcAuthType NfcAndIdPassword = new NfcAuthType("4", "NFC認証＋ID,PW");
        /// <summary>
        /// False only for NotUse, which passes false; every NFC mode takes the constructor default
        /// of true.
        /// </summary>
        public bool Used { get; protected set; }
        protected NfcAuthType(string code, string alias, bool u = true) : base(code, alias)
        {
            CodeMap[code] = this;
            Used = u;
        }

        public static NfcAuthType CodeOf(string c)
        {
            return c == null ? null : CodeOf(c.ToUpper(), CodeMap);
        }
    }

    public class DeviceAuthType : AbsCDef
    {
        protected static readonly Dictionary<string, DeviceAuthType> CodeMap = new Dictionary<string, DeviceAuthType>();
        public static readonly DeviceAuthType NotUse = new DeviceAuthType("0", "未使用", false);
        public static readonly DeviceAuthType DeviceAndIdPassword = new DeviceAuthType("1", "ID,PW認証＋端末認証");
        public static readonly DeviceAuthType DeviceOnlyPermissive = new DeviceAuthType("2", "端末認証のみ（端末認証不可の場合は[ID/PW]に切替）");
        public static readonly DeviceAuthType DeviceOnlyEnforce = new DeviceAuthType("3", "端末認証のみ（端末認証不可の場合はログイン不可）");
        public static readonly DeviceAuthType DeviceAndIdPassword2 = new DeviceAuthType("4", "ID,Password認証＋端末認証（ブラウザの場合は端末認証しない）");
        /// <summary>
        /// As with NfcAuthType, only NotUse reports false and the four device modes all report
        /// true.
        /// </summary>
        public bool Used { get; protected set; }
        protected DeviceAuthType(string code, string alias, bool u = true) : base(code, alias)
        {
            CodeMap[code] = this;
            Used = u;
        }

        public static DeviceAuthType CodeOf(string c)
        {
            return c == null ? null : CodeOf(c.ToUpper(), CodeMap);
        }
    }

    public class LogLevel : AbsCDef
    {
        protected static readonly Dictionary<string, LogLevel> CodeMap = new Dictionary<string, LogLevel>();
        public static readonly LogLevel Trace = new LogLevel("T", "TRACE");
        public static readonly LogLevel Debug = new LogLevel("D", "DEBUG");
        public static readonly LogLevel Info = new LogLevel("I", "INFO");
        public static readonly LogLevel Warn = new LogLevel("W", "WARN");
        public static readonly LogLevel Error = new LogLevel("E", "ERROR");
        public static readonly LogLevel Fatal = new LogLevel("F", "FATAL");

        protected LogLevel(string code, string alias) : base(code, alias)
        {
            CodeMap[code] = this;
        }

        /// <summary>
        /// Codes are single upper-case letters and this lookup keeps the case, so "T" gives Trace
        /// while "t" returns null.
        /// </summary>
        public static LogLevel CodeOf(string c)
        {
            return CodeOf(c, CodeMap);
        }
    }

    public class NetworkStatus : AbsCDef
    {
        /// <summary>
        /// False only for Offline; Online takes the constructor default of true.
        /// </summary>
        public bool IsOnline { get; protected set; }
        protected static readonly Dictionary<string, NetworkStatus> CodeMap = new Dictionary<string, NetworkStatus>();
        public static readonly NetworkStatus Offline = new NetworkStatus("0", "Offline", false);
        public static readonly NetworkStatus Online = new NetworkStatus("1", "Online");

        protected NetworkStatus(string code, string alias, bool u = true) : base(code, alias)
        {
            CodeMap[code] = this;
            IsOnline = u;
        }

        public static NetworkStatus CodeOf(string c)
        {
            return c == null ? null : CodeOf(c.ToUpper(), CodeMap);
        }
    }


    public class UserOperationType : AbsCDef
    {
        /// <summary>
        /// False only for the folder and site download starts, through the constructor flag; all
        /// other operations default to true.
        /// </summary>
        public bool IsTargetExist { get; protected set; }

        protected static readonly Dictionary<string, UserOperationType> CodeMap = new Dictionary<string, UserOperationType>();
        public static readonly UserOperationType ContentShow = new UserOperationType("content_show", "参照");
        public static readonly UserOperationType ContentDownloadStart = new UserOperationType("content_download_start", "コンテンツダウンロード実行");
        public static readonly UserOperationType FolderDownloadStart = new UserOperationType("folder_download_start", "フォルダダウンロード実行", false);
        public static readonly UserOperationType SiteDownloadStart = new UserOperationType("site_download_start", "サイト一括ダウンロード実行", false);
        public static readonly UserOperationType ContentDownloadComplete = new UserOperationType("content_download_complete", "ダウンロード");

        public static readonly UserOperationType ContentSearchApi = new UserOperationType("search_form_api", "コンテンツ一覧取得API");
        public static readonly UserOperationType ContentDownloadApi = new UserOperationType("content_download_api", "コンテンツダウンロードAPI");
        public static readonly UserOperationType MonitorDownloadState = new UserOperationType("monitor_download_state_api", "ダウンロード状況取得API");
        public static readonly UserOperationType ContentOpenFileApi = new UserOperationType("content_file_api", "コンテンツ表示（ファイル）API");
        public static readonly UserOperationType ContentOpenUrlLinkApi = new UserOperationType("content_url_link_api", "コンテンツ表示（URLリンク）API");
        public static readonly UserOperationType ContentOpenHtmlAppApi = new UserOperationType("content_html_app_api", "コンテンツ表示（HTMLアプリ）API");
        public static readonly UserOperationType ContentOpenAppUrlApi = new UserOperationType("content_app_url_api", "コンテンツ表示（アプリURL）API");
        public static readonly UserOperationType ContentOpenNativeAppApi = new UserOperationType("content_native_app_api", "コンテンツ表示（Nativeアプリ）API");
        public static readonly UserOperationType ContentDeletepApi = new UserOperationType("content_delete_api", "コンテンツ削除API");

        protected UserOperationType(string code, string alias, bool u = true) : base(code, alias)
        {
            CodeMap[code] = this;
            IsTargetExist = u;
        }

        public static UserOperationType CodeOf(string c)
        {
            // No upper-casing here, so codes such as "content_show" must match exactly; the null
            // check repeats what the base lookup already does.
            return c == null ? null : CodeOf(c, CodeMap);
        }
    }

    public class OperationTargetType : AbsCDef
    {
        /// <summary>
        /// False for the page, list, search and folder targets; the five content targets take the
        /// default of true.
        /// </summary>
        public bool IsContent { get; protected set; }

        protected static readonly Dictionary<string, OperationTargetType> CodeMap = new Dictionary<string, OperationTargetType>();
        public static readonly OperationTargetType TopPage = new OperationTargetType("top_page", "トップページ", false);
        public static readonly OperationTargetType MessageList = new OperationTargetType("message_list", "お知らせ一覧", false);
        public static readonly OperationTargetType MessageDetail = new OperationTargetType("message_detail", "お知らせ詳細", false);
        public static readonly OperationTargetType RssList = new OperationTargetType("rss_list", "RSS一覧", false);
        public static readonly OperationTargetType NewArrivals = new OperationTargetType("new_arrivals", "新着一覧", false);

        public static readonly OperationTargetType SearchForm = new OperationTargetType("search_form", "検索", false);
        public static readonly OperationTargetType SearchResult = new OperationTargetType("search_result", "検索結果一覧", false);

        public static readonly OperationTargetType Folder = new OperationTargetType("folder", "フォルダ", false);

        public static readonly OperationTargetType ContentFile = new OperationTargetType("content_file", "コンテンツ（ファイル）");
        public static readonly OperationTargetType ContentUrlLink = new OperationTargetType("content_url_link", "コンテンツ（URLリンク）");
        public static readonly OperationTargetType ContentHtmlApp = new OperationTargetType("content_html_app", "コンテンツ（HTMLアプリ）");
        public static readonly OperationTargetType ContentAppUrl = new OperationTargetType("content_app_url", "コンテンツ（アプリURL）");
        public static readonly OperationTargetType ContentNativeApp = new OperationTargetType("content_native_app", "コンテンツ（Nativeアプリ）");

        protected OperationTargetType(string code, string alias, bool u = true) : base(code, alias)
        {
            CodeMap[code] = this;
            IsContent = u;
        }

        public static OperationTargetType CodeOf(string c)
        {
            return c == null ? null : CodeOf(c, CodeMap);
        }

        public bool IsFolder
        {
            // Only TopPage and Folder count, so MessageList, NewArrivals and the search targets
            // are neither folders nor content.
            get { return this == TopPage || this == Folder; }
        }

        /// <summary>
        /// Maps a content type to its target by reference: Binary and File both become ContentFile,
        /// and no content type yields MessageDetail, RssList or either search target.
        /// </summary>
        public static OperationTargetType GetFrom(ContentType ct)
        {
            if (ct == null)
            {
                return null;
            }
            if (ct == ContentType.Binary || ct == ContentType.File)
            {
                return ContentFile;
            }
            if (ct == ContentType.TopPage)
            {
                return TopPage;
            }
            if (ct == ContentType.HTMLApplication)
            {
                return ContentHtmlApp;
            }
            if (ct == ContentType.Folder)
            {
                return Folder;
            }
            if (ct == ContentType.URLLink)
            {
                return ContentUrlLink;
            }
            if (ct == ContentType.ApplicationNative)
            {
                return ContentNativeApp;
            }
            if (ct == ContentType.ApplicationURL)
            {
                return ContentAppUrl;
            }
            if (ct == ContentType.NewArrivalList)
            {
                return NewArrivals;
            }
            if (ct == ContentType.MessageList)
            {
                return MessageList;
            }
            // Reached for ServerCommonMaterials, MessageJson, Message and any instance not matched
            // above, so callers must handle a null target.
            return null;
        }
    }

    public class RetentionPeriod : AbsCDef
    {
        /// <summary>
        /// Null for Unlimited, otherwise a day count. The code is not the count: code "2" gives
        /// Seven with Days 7, and code "3" gives Thirty with Days 30.
        /// </summary>
        public int? Days { get; private set; }

        protected static readonly Dictionary<string, RetentionPeriod> CodeMap = new Dictionary<string, RetentionPeriod>();
        public static readonly RetentionPeriod Unlimited = new RetentionPeriod("0", "無期限", null);
        public static readonly RetentionPeriod One = new RetentionPeriod("1", "1日", 1);
        public static readonly RetentionPeriod Seven = new RetentionPeriod("2", "7日", 7);
        public static readonly RetentionPeriod Thirty = new RetentionPeriod("3", "30日", 30);

        protected RetentionPeriod(string code, string alias, int? days) : base(code, alias)
        {
            CodeMap[code] = this;
            Days = days;
        }

        public static RetentionPeriod CodeOf(string c)
        {
            return c == null ? null : CodeOf(c, CodeMap);
        }
    }
}
