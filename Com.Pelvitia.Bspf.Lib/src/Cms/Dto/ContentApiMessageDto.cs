/*
 * Data contract for one CMS API error, mapping JSON "code" and "message" to Code and Message.
 */
using System.Runtime.Serialization;

namespace Com.Pelvitia.Bspf.Lib.Cms.Dto {
    [DataContract]
    public class ContentApiMessageDto {
        /// <summary>エラーコード。</summary>
        [DataMember(Name = "code")]
        public string Code { get; set; }
        /// <summary>エラーメッセージ。</summary>
        [DataMember(Name = "message")]
        public string Message { get; set; }
    }
}
