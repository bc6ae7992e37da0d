using System;
using System.Collections.Generic;

namespace Com.Velvitia.Lib.Common.Util
{
    /// <summary>
    /// 数値処理関連
    /// </summary>
    public static class NumberUtil
    {
        /// <summary>
        /// Null可能なBool型の値を変換して返します（null:0、true:1、false:0）
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public static int GetFlagInt(bool? b)
        {
            if (!b.HasValue)
            {
                return 0;
            }

            return (b.Value) ? 1 : 0;
        }

        /// <summary>
        /// Null可能なBool型の値を変換して返します（null:false、0:false、その他:true）
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public static bool IsFlagTrue(int? i)
        {
            return (i.HasValue && i.Value != 0);
        }

        /// <summary>
        /// 数値文字列を変換して返す
        /// </summary>
        /// <param name="strs"></param>
        /// <returns></returns>
        public static IList<int> GetIntegersFromStrings(params string[] strs)
        {
            // Empty, null and unparsable entries are skipped silently, so the result can be
            // shorter than the input and never signals a bad value.
            if (strs == null || strs.Length <= 0) return new int[0];

            List<int> ret = new List<int>(strs.Length);
            foreach (var minus in strs)
            {
                if (String.IsNullOrEmpty(minus)) continue;
                try
                {
                    // Trim allows padded entries such as " 12"; values outside the int range throw
                    // and are dropped like any other bad text.
                    ret.Add(int.Parse(minus.Trim()));
                }
                catch { }
            }
            return ret;
        }

        /// <summary>
        /// カンマ区切り数値文字列を変換し返す
        /// </summary>
        /// <param name="csv"></param>
        /// <returns></returns>
        public static IList<int> GetIntegersFromStrings(string csv)
        {
            // "1,,x,3" gives [1, 3]: the empty piece and "x" are skipped.
            if (csv == null || csv.Length <= 0) return new List<int>(0);
            return GetIntegersFromStrings(csv.Split(','));
        }

        /// <summary>
        /// 数値文字列から変換した数値を返します
        /// </summary>
        /// <param name="strs">数値文字列</param>
        /// <returns></returns>
        public static IList<long> GetLongsFromStrings(params string[] strs)
        {
            if (strs == null || strs.Length <= 0) return new long[0];

            List<long> ret = new List<long>(strs.Length);
            foreach (var minus in strs)
            {
                if (String.IsNullOrEmpty(minus)) continue;
                try
                {
                    ret.Add(long.Parse(minus.Trim()));
                }
                catch { }
            }

            return ret;
        }

        /// <summary>
        /// 桁区切り記号つきで単位変換済みの文字列として返す
        /// （0の時は"0KB"）
        /// </summary>
        /// <param name="size">サイズ</param>
        /// <returns></returns>
        public static string GetFormatSizeString(long size)
        {
            // Zero is special-cased here only; the overloads with a factor print "1KB" for zero.
            if (size == 0) return "0KB";
            return GetFormatSizeString(size, 1024);
        }

        /// <summary>
        /// 桁区切り記号つきで単位変換済みの文字列として返す（変換係数変更可能）
        /// </summary>
        /// <param name="size">サイズ</param>
        /// <param name="p">単位換算の際に使用する数値</param>
        /// <returns></returns>
        public static string GetFormatSizeString(long size, int p)
        {
            return GetFormatSizeString(size, p, "#,##0.##");
        }

        /// <summary>
        /// 桁区切り記号つきで単位変換済みの文字列として返す（変換係数・数値形式指定可能）
        /// </summary>
        /// <param name="size">サイズ</param>
        /// <param name="p">単位換算の際に使用する数値</param>
        /// <param name="specifier">数値形式指定子</param>
        /// <returns></returns>
        public static string GetFormatSizeString(long size, int p, string specifier)
        {
            string[] sizeStrList = { "", "K", "M", "G", "T", "P", "E", "Z", "Y" };

            int idx = 0;
            // The size is divided as a double, so 1536 with p=1024 prints "1.5KB" and the
            // specifier's decimals show. A p of 1 or less never ends this loop.
            double value = size;
            while (value >= p)
            {
                value /= p;
                idx++;
            }

            // Any size below p, including zero and negatives, is reported as "1KB".
            if (idx == 0) return "1KB";
            // Past the last unit the prefix becomes "-", e.g. "1-B".
            return String.Format("{0}{1}B", value.ToString(specifier), (idx < sizeStrList.Length) ? sizeStrList[idx] : "-");
        }
    }
}
