/*
 * Defines the app-wide string and integer constants: the URL scheme and its user ID parameter, the
 * storage key, the local root folder, the user agent suffix, cookie names, the tab limit and
 * context names. It also defines BspfWebException, which passes an HTTP status code to
 * BspfException, and the TagType and ServerType enums.
 */
using System;
using System.Net.Http;

namespace Com.Pelvitia.Bspf.Lib {
    /// <summary>設定定数クラス。</summary>
    public class BspfConstants {
        /// <summary>Webサイトプロトコル</summary>
        public const string SCHEME = "mobilesuite-mp";
        /// <summary>プロトコル引数名：ユーザーID</summary>
        public const string SCHEME_PARAM_USERID = ";userid=";
        /// <summary>Applications.Dataストレージのアプリケーションキー。</summary>
        public const string APPLICATION_KEY = "Com.Pelvitia.Bspf.Application";
        /// <summary>ローカル資材のルート. MUST BE LOWER CASE.</summary>
        public const string PATH_LOCAL_ROOT = "local";
        /// <summary>UserAgent文字列末尾識別文字</summary>
        public const string USERAGENT_SUFFIX = @"(MobilePortalApp_Windows8_3.9.0) MSAppHost";
        /// <summary>セッションID設定Cookieのキー。</summary>
        public const string KEY_COOKIE_SESSION_ID = "_session_id";
        /// <summary>SSOトークン設定Cookieのキー。</summary>
        public const string KEY_COOKIE_SSO_TOKEN = "FJMOBILESUITEID";

        /// <summary>メインタブ除くタブ最大数。</summary>
        public const int COUNT_TABS_MAX_WITHOUT_MAIN = 4;
        /// <summary>メイン画面表示コンテキスト名。</summary>
        public const string CONTEXT_NAME_MAIN = "context_main";
        /// <summary>コンテキスト名のプレフィックス。</summary>
        public const string CONTEXT_NAME_PREFIX = "context_";
        [Obsolete("Use CONTEXT_NAME_MAIN")]
        public const string TAB_NAME_MAIN = "tab0";
        /// <summary>
        /// Kept next to TAB_NAME_MAIN for older tab-based names; the context-based constants above
        /// take their place.
        /// </summary>
        [Obsolete("CONTEXT_NAME_PREFIX")]
        public const string TAB_NAME_PREFIX = "tab";
    }

    public class BspfWebException : BspfException {
        public bool IsUnauthorized {
            // True only for status code 401; every other code, including other 4xx codes, gives
            // false.
            get { return StatusCode == 401; }
        }

        /// <summary>
        /// No inner exception is passed, so only the message and status code reach BspfException.
        /// </summary>
        public BspfWebException(int statusCode, string msg = null) : base(msg, null, statusCode) {
        }

        /// <summary>
        /// The message comes from the response's ReasonPhrase and the code from its StatusCode cast
        /// to int.
        /// </summary>
        public BspfWebException(HttpResponseMessage res) : base(res == null ? null : res.ReasonPhrase, null, (int)res.StatusCode) {
        }
    }
}

namespace Com.Pelvitia.Bspf.Lib {
    /// <summary>タグ種別。</summary>
    public enum TagType {
        /// <summary>ユーザー個別のタグ</summary>
        INDIVIDUAL = 1,
        /// <summary>共通のタグ</summary>
        COMMON = 2,
    }

    /// <summary>サーバー種別。</summary>
    public enum ServerType {
        /// <summary>クラウド上のサーバー（既定）</summary>
        BserverOnCloud = 1,
    }
}
