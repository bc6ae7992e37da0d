/*
 * Paging request read from bridge JSON under the keys limit and offset. ListingPageInfo skips
 * Offset items and then takes Limit items.
 */
using System.Runtime.Serialization;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Dto
{
    /// <summary>
    /// 一覧取得オプション（取得件数と開始位置）
    /// </summary>
    [DataContract]
    public class ListingOption
    {
        [DataMember(Name = "limit")]
        public int Limit { get; set; }

        [DataMember(Name = "offset")]
        public int Offset { get; set; }
    }
}
