/*
 * Extension methods that read typed values from JObjects with defaults. Get is the common filter:
 * a non-object receiver, a missing key, JSON null or undefined all become null. Each Opt method
 * then turns null, or a value that cannot be converted, into its default. Integer reads go through
 * OptNullableLong, and int values are narrowed from its result.
 */
using System;
using System.Globalization;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.Pelvitia.Bspf.Lib.Util
{
    /// <summary>
    /// JSONの値を型を指定して取り出すユーティリティ。対象がnullやキーがない場合は既定値を返す。
    /// </summary>
    public static class JsonUtil
    {
        private static JToken Get(JToken o, string key)
        {
            // Casting with as means an array or plain value receiver gives null instead of
            // throwing.
            var v = (o as JObject)?[key];
            return v == null || v.Type == JTokenType.Null || v.Type == JTokenType.Undefined ? null : v;
        }

        public static string OptString(this JToken o, string key, string def = null)
        {
            var v = Get(o, key);
            return v == null ? def : OptString(v);
        }

        /// <summary>
        /// 値そのものを文字列として取り出す（文字列以外の値はJSON表記、日時はISO 8601）。
        /// </summary>
        public static string OptString(this JToken v)
        {
            if (v == null || v.Type == JTokenType.Null) return null;
            if (v.Type == JTokenType.String) return (string)v;
            // Non-string values are written as compact JSON with the surrounding quotes trimmed:
            // 12.5 gives "12.5", true gives "true", and a date token gives its ISO text without
            // quotes.
            return v.ToString(Formatting.None).Trim('"');
        }

        public static int OptInt(this JToken o, string key, int def = 0)
        {
            return OptNullableInt(o, key) ?? def;
        }

        public static long OptLong(this JToken o, string key, long def = 0)
        {
            return OptNullableLong(o, key) ?? def;
        }

        public static int? OptNullableInt(this JToken o, string key)
        {
            var l = OptNullableLong(o, key);
            // In the default unchecked context, a long outside the int range wraps: 4294967297
            // gives 1.
            return l == null ? (int?)null : (int)l.Value;
        }

        public static long? OptNullableLong(this JToken o, string key)
        {
            var v = Get(o, key);
            if (v == null) return null;
            try
            {
                // Strings such as "42" parse to 42, doubles round (3.7 gives 4), and true gives 1.
                // A non-numeric string, or an object or array that fails the JValue cast, throws
                // and gives null.
                return Convert.ToInt64(((JValue)v).Value, CultureInfo.InvariantCulture);
            }
            catch
            {
                return null;
            }
        }

        public static bool OptBool(this JToken o, string key, bool def = false)
        {
            var v = Get(o, key);
            if (v == null) return def;
            try
            {
                // The string "true" or "False" parses, and any nonzero number gives true; a string
                // such as "1" throws and gives the default.
                return Convert.ToBoolean(((JValue)v).Value, CultureInfo.InvariantCulture);
            }
            catch
            {
                return def;
            }
        }

        public static JObject OptObject(this JToken o, string key, JObject def = null)
        {
            // A value that is present but not an object also gives the default.
            return Get(o, key) as JObject ?? def;
        }

        public static JObject OptObject(this JToken v)
        {
            return v as JObject;
        }

        public static JArray OptArray(this JToken o, string key, JArray def = null)
        {
            return Get(o, key) as JArray ?? def;
        }

        public static string Stringify(JToken json)
        {
            return json == null ? null : json.ToString(Formatting.None);
        }

        public static JToken CreateStringValue(string s)
        {
            return new JValue(s);
        }

        /// <summary>
        /// 日時をISO 8601形式（タイムゾーン付き）の文字列にする。
        /// </summary>
        public static string CreateDateStringValue(DateTime d)
        {
            // zzz adds the offset as hours and minutes with a sign.
            return d.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// JavaScriptの文字列リテラル（二重引用符の中）に埋め込めるようにエスケープする。nullは空文字。
        /// </summary>
        public static string Escape(object o)
        {
            if (o == null) return string.Empty;
            var quoted = JsonConvert.ToString(o.ToString());
            // JsonConvert.ToString returns a quoted and escaped JSON string, and Substring removes
            // the outer quotes: a"b becomes a\"b. Non-strings are converted with ToString first.
            return quoted.Substring(1, quoted.Length - 2);
        }
    }
}
