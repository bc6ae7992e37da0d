/*
 * Shared arguments of entity operations, read from bridge JSON: an operation code, the target ids
 * and a paging option.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Com.Pelvitia.Bspf.Lib.Persistence.CDef;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Dto
{
    /// <summary>
    /// エンティティ操作系アクションの共通引数（操作種別、対象ID、一覧取得オプション）
    /// </summary>
    [DataContract]
    public class SimpleEntityOperationArgument
    {
        /// <summary>
        /// 操作種別のコード（<see cref="Persistence.CDef.OperationType"/>）
        /// </summary>
        [DataMember(Name = "operationType")]
        public string OperationTypeCode { get; set; }

        public OperationType OperationType
        {
            // Converted from the code on every read, so it always follows the current
            // OperationTypeCode. It has no DataMember, so it is never read from the JSON itself.
            get { return OperationType.CodeOf(OperationTypeCode); }
        }

        [DataMember(Name = "ids")]
        public IList<int> Ids { get; set; }

        [DataMember(Name = "listingOption")]
        public ListingOption ListingOption { get; set; }
    }
}
