/*
 * Cuts one page out of a sequence. The source is enumerated once into a list, its full count is
 * kept as Total, and Offset items are skipped before Limit items are taken into Data.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Dto
{
    /// <summary>
    /// 一覧の1ページ分（オプションの開始位置から取得件数まで）と全件数
    /// </summary>
    [DataContract]
    public class ListingPageInfo<T>
    {
        public ListingPageInfo(IEnumerable<T> source, ListingOption option)
        {
            var all = source.ToList();
            Total = all.Count;
            Limit = option.Limit;
            Offset = option.Offset;
            // For example, 25 items with offset 20 and limit 10 give items 20 to 24 and Total 25.
            // An offset past the end, or a limit of 0, gives an empty Data.
            Data = all.Skip(Offset).Take(Limit).ToList();
        }

        /// <summary>
        /// このページのデータ
        /// </summary>
        public IList<T> Data { get; private set; }

        [DataMember(Name = "total")]
        public int Total { get; private set; }

        [DataMember(Name = "limit")]
        public int Limit { get; private set; }

        [DataMember(Name = "offset")]
        public int Offset { get; private set; }
    }
}
