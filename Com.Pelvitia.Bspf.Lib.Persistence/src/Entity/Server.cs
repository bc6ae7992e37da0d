/*
 * Maps one row of the servers table, which describes a content server. Each row holds a UUID, a
 * display name, an archive key and salt, an origin URL, a type, a login-required flag and an SSO
 * target URL. The API, home, login and cookie-origin URLs are derived from Origin on each read
 * rather than stored. IsSameOrigin and IsAutoLoginTarget first run a string prefix test against
 * Origin or SsoTarget, then confirm by parsing both sides and comparing host and port. Static
 * helpers convert between CMS IDs and server UUIDs by adding or stripping a two-character prefix,
 * and create a time-based salt.
 */
using System;
using System.Text;

using SQLite;


namespace Com.Pelvitia.Bspf.Lib.Persistence.Entity
{
    /// <summary>
    /// サーバーの情報を保存するテーブルのレコードに対応するクラス
    /// </summary>
    [Table(TABLENAME)]
    public class Server : AbsBspfEntity
    {
        /// <summary>
        /// プライバシーポリシーのデフォルト値（URL）。
        /// 特に指定がなければここで指定したURLを表示する。
        /// </summary>
        public const string UrlOfPrivacyPolicyDefault = "http://portal.example/about/compliance/privacy/?ft=privacy";

        /// <summary>
        /// テーブル名
        /// </summary>
        public const string TABLENAME = "servers";

        /// <summary>
        /// IDのデフォルト値
        /// </summary>
        public const int ID_DEFAULT = 1;

        #region プロパティ

        /// <summary>
        /// サーバUUID
        /// </summary>
        public string ServerUuid { get; set; }

        /// <summary>
        /// サーバ名（画面表示用）
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// 鍵
        /// </summary>
        public string ArchiveKey { get; set; }

        /// <summary>
        /// 鍵 ("base64:"などの接頭辞を除いた本体のバイト配列)
        /// </summary>
        [Ignore]
        public byte[] ArchiveKeyAsBytes
        {
            // Decodes the whole ArchiveKey string as Base64, with no prefix handling. A null key
            // throws ArgumentNullException and non-Base64 text throws FormatException. The setter
            // stores the Base64 text of the bytes it is given.
            get { return Convert.FromBase64String(ArchiveKey); }
            set { ArchiveKey = Convert.ToBase64String(value); }
        }

        /// <summary>
        /// 塩
        /// </summary>
        public string ArchiveKeySalt { get; set; }

        /// <summary>
        /// 塩 (バイト配列)
        /// </summary>
        [Ignore]
        public byte[] ArchiveKeySaltAsBytes { get { return Encoding.UTF8.GetBytes(ArchiveKeySalt); } }

        /// <summary>
        /// サーバのURLの元
        /// </summary>
        public string Origin { get; set; }

        /// <summary>
        /// API 呼び出し時に使用するURL
        /// </summary>
        [Ignore]
        public string ApiUrl { get { return Origin + "/api"; } }

        /// <summary>
        /// サーバー種別
        /// </summary>
        public Int32 ServerType { get;set; }

        /// <summary>
        /// ログイン認証要否フラグ
        /// </summary>
        public Int32 LoginRequiredFlag { get; set; }

        /// <summary>
        /// ログインなしでの閲覧の許可（ログイン認証要否フラグを反転させたもの）
        /// </summary>
        [Ignore]
        public bool IsPermitNoLogin
        {
            get
            {
                // True exactly when NumberUtil.IsFlagTrue reports LoginRequiredFlag as false.
                return !Com.Velvitia.Lib.Common.Util.NumberUtil.IsFlagTrue(LoginRequiredFlag);
            }
        }

        /// <summary>
        /// スタートページのCMS内ID
        /// </summary>
        [Ignore]
        public string ContentIdOfStartPage { get { return "root"; } }

        /// <summary>
        /// ホーム画面のURL
        /// </summary>
        [Ignore]
        public string UrlOfHome { get { return Origin + "/"; } }

        /// <summary>
        /// ログイン画面のURL
        /// </summary>
        [Ignore]
        public string UrlOfLogin { get { return Origin + "/login?return_to=%2Fpublic"; } }

        /// <summary>
        /// Cookie設定で使用するOriginパラメーターの値
        /// </summary>
        [Ignore]
        public virtual string CookieOrigin
        {
            get
            {
                var origin = Origin;
                // A null or empty Origin yields null instead of reaching the Uri constructor.
                if (String.IsNullOrEmpty(origin))
                {
                    return null;
                }
                else
                {
                    // An Origin that is not an absolute URI makes this constructor throw
                    // UriFormatException.
                    var uri = new Uri(origin);
                    var port = uri.Port;
                    return String.Format("{0}://{1}{2}",
						uri.Scheme,
						uri.Host,
						port > 0 ? ":" + port : string.Empty);
                }
            }
        }

        /// <summary>
        /// 引数で指定されたURLのOriginが当オブジェクトで保持しているOriginと同じかどうかを判別するメソッド。
        /// たとえばSSO認証URLなどはこのメソッドで判定すると都合がよい。
        /// </summary>
        /// <param name="url">URL文字列</param>
        /// <returns>引数で指定されたURLのOriginが当オブジェクトで保持しているOriginと同一かどうか</returns>
        public bool IsSameOrigin(string url)
        {
            // A null or empty url and a null Origin both give false.
            if (String.IsNullOrEmpty(url))
            {
                return false;
            }
            var origin = this.Origin;
            if (origin == null)
            {
                return false;
            }
            if (url.StartsWith(this.Origin))
            {
                // Either constructor throws UriFormatException if its text is not an absolute URI.
                // Because Uri normalizes default ports, an explicit :443 still matches a plain
                // https Origin.
                var o = new Uri(origin);
                var u = new Uri(url);
                return (o.Host == u.Host) && (o.Port == u.Port);
            }
            return false;
        }

        /// <summary>
        /// プライバシーポリシーのURL
        /// </summary>
        [Ignore]
        public string UrlOfPrivacyPolicy { get { return UrlOfPrivacyPolicyDefault; } }

        #region CUC-VIEW用
        /// <summary>
        /// SSO認証対象URL 
        /// </summary>
        public String SsoTarget { get; set; }

        /// <summary>
        /// 引数で指定されたURIがSSO対象のURLであるかどうかを判定する。
        /// 当オブジェクトが保有しているSSO認証の対象URLと同じであればtrue。
        /// 違う場合や、引数uriがnullの場合はfalseを返す。
        /// 
        /// </summary>
        /// <param name="uri">対象URL</param>
        /// <returns>SSO対象であればtrue、そうでなければfalse</returns>
        public bool IsAutoLoginTarget(Uri uri)
        {
            // Returns false for a null uri or a null SsoTarget before any parsing happens.
            if (uri == null)
            {
                return false;
            }
            var sso = this.SsoTarget;
            if (sso == null)
            {
                return false;
            }
            var key = uri.ToString();
            if (String.IsNullOrEmpty(key))
            {
                return false;
            }
            // A string prefix check against the exact SsoTarget text runs first, so only matching
            // URIs go on to be parsed.
            if (!key.StartsWith(this.SsoTarget))
            {
                return false;
            }
            Uri target;
            // TryCreate keeps a malformed SsoTarget from throwing. The IsAbsoluteUri test must
            // come before reading uri.Host, which throws on a relative Uri.
            if (!Uri.TryCreate(sso, UriKind.Absolute, out target) || !uri.IsAbsoluteUri)
            {
                return false;
            }
            // As in IsSameOrigin, Uri normalizes default ports, so the host and port comparison
            // decides the final match.
            return (target.Host == uri.Host) && (target.Port == uri.Port);
        }
        #endregion
        #endregion

        #region ユーティリティ・メソッド

        /// <summary>
        /// CMS内ID情報からUUIDを取得する
        /// </summary>
        /// <param name="idInCms">CMS内ID</param>
        /// <returns>UUID</returns>
        public static string GetUuidFromIdInCms(string idInCms)
        {
            // For example, 42 becomes s-42. A null argument yields just s-.
            return "s-" + idInCms;
        }

        /// <summary>
        /// UUID からCMS内ID情報を取得する
        /// </summary>
        /// <param name="uuid">UUID</param>
        /// <returns>CMS内のID</returns>
        public static string GetIdInCmsFromUuid(string uuid)
        {
            // Anything shorter than three characters, including s- alone, has no ID part and gives
            // null.
            if (string.IsNullOrEmpty(uuid) || uuid.Length < 3)
            {
                return null;
            }
            else
            {
                // Drops the first two characters without checking that they are s-. So s-42 gives
                // 42, but any other two-character prefix is stripped the same way.
                return uuid.Substring(2);
            }
        }

        /// <summary>
        /// 新規のサーバーを作る際のパスワードの塩情報を生成する
        /// </summary>
        /// <returns></returns>
        public static string GenerateSalt()
        {
            // Uses the current local time in ticks, written as a decimal string. Two salts made
            // within the clock's resolution are therefore identical.
            return DateTime.Now.Ticks.ToString();
        }
        #endregion 
    }
}
