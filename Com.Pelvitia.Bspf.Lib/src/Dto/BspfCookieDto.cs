/*
 * Holds one cookie's key, value, target origin and a verified flag. IsSameKeyValue compares two
 * cookies by key and value only. The static GetOriginFromUrl helper reduces a URL to its scheme,
 * host and port.
 */
namespace Com.Pelvitia.Bspf.Lib.Dto
{
    /// <summary>
    /// BspfCookieDtoを表現するクラス
    /// </summary>
    public class BspfCookieDto
    {
        /// <summary>
        /// セッション管理キーとして扱うCookieキー。
        /// ポータルアプリの場合は_session_id。
        /// 環境毎のポータルまたはアプリケーションに合わせて変更すること。
        /// </summary>
        public const string SESSION_KEY_PORTAL = "_session_id";



        // キー
        public string Key { get; set; }

        // 値
        public string Value { get; set; }

        // 対象のOrigin
        public string Origin { get; set; }

        // 認証済みであることを示すフラグ
        public bool IsVerified { get; set; }

        /// <summary>
        /// キーと値の重複チェック
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool IsSameKeyValue(BspfCookieDto data)
        {
            // A null argument counts as different instead of throwing.
            if (data == null)
            {
                return false;
            }

            // The static string.Equals accepts null on either side, so two cookies with null keys
            // and equal values match; Origin and IsVerified are ignored.
            return (string.Equals(data.Key, this.Key)
                 && string.Equals(data.Value, this.Value));
        }

        // ------------------------------------------------------------
        // 処理
        // ------------------------------------------------------------
        /// <summary>
        /// URLの文字列からOriginを抽出
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string GetOriginFromUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            // System.Uri throws for relative or malformed text, so only absolute URLs reach the
            // formatting below.
            var uri = new System.Uri(url);

            // ポート番号がなければ省略
            var port = uri.Port;
            return string.Format("{0}://{1}{2}"
                               , uri.Scheme
                               , uri.Host
                               , port > 0 ? ":" + port : string.Empty
                                 );
        }
    }
}
