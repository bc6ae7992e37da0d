/*
 * Helpers that turn stored entity values into strings: an ID with its two-character prefix cut
 * off, and a date-time in ISO 8601 form with its UTC offset.
 */
using System;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Util
{
    /// <summary>
    /// エンティティ共通のユーティリティ
    /// </summary>
    public static class EntityUtil
    {
        /// <summary>
        /// UUID（"c-42" など2文字の接頭辞付き）からCMS内IDを取得する。3文字未満はnull。
        /// </summary>
        public static string GetIdInCms(string uuid)
        {
            if (string.IsNullOrEmpty(uuid) || uuid.Length < 3)
            {
                return null;
            }
            // For example, "c-42" gives "42". The length check above makes a two-character value
            // such as "c-" give null instead of an empty string.
            return uuid.Substring(2);
        }

        /// <summary>
        /// 日時をISO 8601形式の文字列にする。nullはnull。
        /// </summary>
        public static string CreateISODateTimeStringValue(DateTime? dateTime)
        {
            return dateTime == null ? null : dateTime.Value.ToString("yyyy-MM-dd'T'HH:mm:sszzz");
        }
    }
}
