/*
 * Static helpers for values exchanged with the server, none of them keeping any state. They format
 * and parse date-time strings with a UTC offset, and convert names between snake_case and
 * PascalCase. They also give the current culture as a locale code and build the User-Agent string
 * that BzWebClient puts on every request.
 */
using System;
using System.Text;
using System.Globalization;
using System.Reflection;

namespace Com.Pelvitia.Bspf.Mpdlr.Common
{
    /// <summary>
    /// サーバIF用ユーティリティクラス
    /// </summary>
    public class ServerIFUtil
    {
        /// <summary>
        /// 日時の書式を表す定数です。
        /// </summary>
        public const string DATETIME_FORMAT = "yyyy-MM-dd'T'HH:mm:sszzz";

        /// <summary>
        /// 日付時刻オブジェクトを文字列に変換する
        /// </summary>
        /// <param name="datetime">変換対象の日付時刻オブジェクト</param>
        /// <returns>日時文字列</returns>
        public static string ConvertDateTimeToString(DateTime datetime)
        {
            // "zzz" writes the UTC offset with a colon, such as "+09:00", after the seconds.
            return datetime.ToString(ServerIFUtil.DATETIME_FORMAT);
        }

        /// <summary>
        /// 変換対象を日付時刻オブジェクトへ変換する
        /// </summary>
        /// <param name="target">文字列</param>
        /// <returns>日時オブジェクト</returns>
        public static DateTime ConvertStringToDateTime(string target)
        {
            // Reads strings written by ConvertDateTimeToString; RoundtripKind keeps a UTC marker
            // or an offset instead of treating the time as local.
            return DateTime.Parse(target, null, DateTimeStyles.RoundtripKind);
        }

        /// <summary>
        /// スネークケース文字列をパスカルケース文字列に変換する
        /// </summary>
        /// <param name="name">変換対象文字列</param>
        /// <returns>パスカルケース変換済み文字列</returns>
        public static string ConvertSnakeToPascal(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }

            StringBuilder buf = new StringBuilder();
            // E.g. "update_module_list" splits into three parts and becomes "UpdateModuleList"; a
            // leading, trailing or doubled "_" gives an empty part, and Substring then throws.
            string[] splits = name.Split(new char[] { '_' });
            foreach (string spl in splits)
            {
                // Only the first letter of each part is uppercased; the rest is kept as is.
                buf.Append(spl.Substring(0, 1).ToUpper());
                if (spl.Length > 1)
                {
                    buf.Append(spl.Substring(1, spl.Length - 1));
                }
            }

            return buf.ToString();
        }

        /// <summary>
        /// パスカルケース文字列をスネークケース文字列に変換する
        /// </summary>
        /// <param name="name">変換対象文字列</param>
        /// <returns>スネークケース変換済み文字列</returns>
        public static string ConvertPascalToSnake(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }

            // 先頭以外の大文字の前に'_'を挿入し、全体を小文字に
            string rtn = name;
            // Walks backwards so each insert does not shift positions still to be checked, and
            // skips index 0. E.g. "UpdateModuleList" becomes "update_module_list", and "XMLData"
            // becomes "x_m_l_data".
            for (int i = rtn.Length - 1; i > 0; i--)
            {
                if (Char.IsUpper(rtn[i]))
                {
                    rtn = rtn.Insert(i, "_");
                }
            }
            return rtn.ToLower();
        }

        /// <summary>
        /// アプリケーションのロケールを返す
        /// </summary>
        /// <returns>ロケール文字列</returns>
        public static string GetLocaleString()
        {
            // E.g. "ja-JP" becomes "ja_JP".
            return CultureInfo.CurrentCulture.Name.Replace("-", "_");
        }

        /// <summary>
        /// User-Agent情報を作成する
        /// </summary>
        /// <returns>User-Agent情報文字列</returns>
        public static string CreateUserAgentString()
        {
            string model = HardwareUtil.GetModel();

            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // A product token with the assembly version, followed in parentheses by OS version,
            // locale and machine model; the model is empty when the WMI query fails.
            string userAgentStr = string.Format(
                "Portal/Agent/{0} ({1}; {2}; {3})",
                version,                            //Portalアプリのバージョン
                Environment.OSVersion.ToString(),   //OS
                GetLocaleString(),                  //ロケール
                model                               //機種
                );

            return userAgentStr;
        }
    }
}
