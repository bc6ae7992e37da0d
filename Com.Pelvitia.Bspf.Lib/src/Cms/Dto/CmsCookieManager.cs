/*
 * Keeps cookies in memory in a two-level map: origin ID to cookie name to CookieDto. Lookups
 * return null for a missing origin or key, and for null or empty input. AddOrUpdate creates the
 * per-origin map on first use and replaces existing entries, returning the one it replaced.
 */
using System.Collections.Generic;

namespace Com.Pelvitia.Bspf.Lib.Cms.Dto {
    /// <summary>
    /// CMS-APIにおける共有Cookie情報管理クラス。
    /// </summary>
    [System.Obsolete]
    public class CmsCookieManager {

        /// <summary>オリジンIDをキーとするCookie情報を保持する。同格要素はすべて連想配列を保持する。</summary>
        private readonly Dictionary<string, IDictionary<string, CookieDto>> OriginCookieMap = new Dictionary<string, IDictionary<string, CookieDto>>();

        /// <summary>
        /// オリジンIDに紐づいたCookie情報の連想配列を返却する。
        /// </summary>
        /// <param name="origin">オリジンID</param>
        /// <returns></returns>
        public IDictionary<string, CookieDto> GetByOrigin(string origin) {
            // Also keeps a null origin away from Dictionary.TryGetValue, which throws on a null
            // key.
            if (string.IsNullOrEmpty(origin)) {
                return null;
            }

            IDictionary<string, CookieDto> cookieMap;
            if (OriginCookieMap.TryGetValue(origin, out cookieMap)) {
                return cookieMap;
            }

            // no cookie in the domain
            return null;
        }

        /// <summary>
        /// オリジンIDに対するCookieキーで検索する。
        /// </summary>
        /// <param name="origin">オリジンID</param>
        /// <param name="key">Cookie名</param>
        /// <returns></returns>
        public CookieDto GetCookie(string origin, string key) {
            // The inner per-origin dictionary would throw on a null key, so null is rejected here.
            if (key == null) {
                return null;
            }

            var fromDomain =  GetByOrigin(origin);
            if (fromDomain == null) {
                return null;
            }

            CookieDto cookie;
            if (fromDomain.TryGetValue(key, out cookie)) {
                return cookie;
            }

            // specified key's cookies is not exists
            return null;
        }

        /// <summary>
        /// srcとキーが一致するするCookie情報をCookieマネージャのデータから検索する。
        /// Domain値に一致しないものは含めない。
        /// </summary>
        /// <param name="src">キー名</param>
        /// <returns></returns>
        public CookieDto GetCookie(CookieDto src) {
            if (src == null) {
                return null;
            }
            // Matches on Origin and Key only; the stored cookie's value may differ from src.
            return GetCookie(src.Origin, src.Key);
        }

        /// <summary>
        /// <paramref name="data"/>をCookie情報として取り込む（存在していれば上書き、なければ新規追加）。
        /// </summary>
        /// <param name="data">Cookie情報をCookieを格納したDto</param>
        /// <returns>追加時には前回の値（存在しなければ<c>null</c>）を、上書き時は更新前の値を返却する。</returns>
        public CookieDto AddOrUpdate(CookieDto data) {
            if (data == null) {
                return null;
            }

            string key = data.Key;
            string domain = data.Origin;
            // Data without a key or origin is not stored, and the result is null just as for a new
            // entry.
            if (key == null || string.IsNullOrEmpty(domain)) {
                return null;
            }

            IDictionary<string, CookieDto> fromDomain = GetByOrigin(domain);
            if (fromDomain == null) {
                fromDomain = new Dictionary<string, CookieDto>();
                // Creates the per-origin map the first time a cookie arrives for that origin.
                OriginCookieMap.Add(domain, fromDomain);
            }

            CookieDto ret;
            if (!fromDomain.TryGetValue(key, out ret)) {
                ret = null;
            }
            // The new object always replaces the old one, even when both hold the same values.
            fromDomain[key] = data;

            // When IsSameKeyValue reports a match with the replaced entry, its IsVerified flag is
            // copied to the new object, so re-adding an identical cookie keeps its verification. A
            // changed cookie keeps data's own flag.
            if (ret != null && ret.IsSameKeyValue(data)) {
                data.IsVerified = ret.IsVerified;
            }
            return ret;
        }
    }   // end class CmsCookieManager

}   // end namesapce com.pelvitia.bspf.lib.cms.dto
