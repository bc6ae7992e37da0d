/*
 * Holds one cookie's key, value, origin and a verified flag. It also compares two cookies by key
 * and value, and reduces a URL to its scheme, host and port.
 */
using System;

namespace Com.Pelvitia.Bspf.Lib.Cms.Dto
{
    /// <summary>
    /// @since PRTB6
    /// </summary>
    [Obsolete]
    public class CookieDto
    {
        public string Key { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// Cookieをセットしたドメイン
        /// </summary>
        public string Origin { get; set; }

        public bool IsVerified { get; set; }

        /// <summary>
        /// Compares only Key and Value, ordinally and case-sensitively; Origin and IsVerified are
        /// ignored, and a null argument gives false.
        /// </summary>
        public bool IsSameKeyValue(CookieDto data)
        {
            if (data == null)
            {
                return false;
            }
            return string.Equals(data.Key, this.Key) && string.Equals(data.Value, this.Value);
        }

        public static string GetOriginFromUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            Uri uri = new Uri(url);
            int p = uri.Port;
            return string.Format("{0}://{1}{2}", uri.Scheme, uri.Host, p > 0 ? ":" + p : string.Empty);
        }
    }
}
