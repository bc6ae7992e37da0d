/*
 * Holds a CMS list-contents response. Under DataContract, data-contract serializers map only the
 * members marked DataMember ("count", "contents"), so Status and Errors are not read by them.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Com.Pelvitia.Bspf.Lib.Cms.Dto {
    /// <summary>
    /// CMS-APIから取得する応答データのDTO。
    /// </summary>
    [DataContract]
    public class ContentApiListContentsResultDto {
        /// <summary></summary>
        public string Status { get; set; }
        /// <summary></summary>
        [DataMember(Name = "count")]
        public int? Count { get; set; }
        /// <summary>APIからのエラーメッセージリスト。</summary>
        public IList<ContentApiMessageDto> Errors { get; set; }
        /// <summary>
        /// Each element of the JSON "contents" array becomes one ContentApiContentDto.
        /// </summary>
        [DataMember(Name = "contents")]
        public IList<ContentApiContentDto> Contents { get; set; }
    }
}
