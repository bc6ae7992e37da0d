/*
 * Data-contract DTO for a content entry as exchanged with the content API. Each property carrying
 * a DataMember is bound to the camel-case JSON key in its attribute. Numeric members are nullable,
 * so a key missing from the payload stays null instead of becoming 0.
 */
using System.Runtime.Serialization;


namespace Com.Pelvitia.Bspf.Lib.Cms.Dto
{
    [DataContract]
    public class ContentApiContentDto {
        [DataMember(Name="contentName")]
        public string ContentName { get; set; }

        [DataMember(Name="contentType")]
        public string ContentType { get; set; }

        [DataMember(Name="status")]
        public string Status { get; set; }

        [DataMember(Name="contentAt")]
        public string ContentAt { get; set; }

        /// <summary>
        /// Has no DataMember attribute, so a DataContract serializer neither reads nor writes it.
        /// </summary>
        public string UpdatedAt;

        [DataMember(Name="contentId")]
        public long? ContentId { get; set; }

        [DataMember(Name="contentCode")]
        public string ContentCode { get; set; }

        [DataMember(Name="folderName")]
        public string FolderName { get; set; }

        [DataMember(Name="folderId")]
        public long? FolderId { get; set; }

        [DataMember(Name="folderCode")]
        public string FolderCode { get; set; }

        [DataMember(Name="categoryId")]
        public long? CategoryId { get; set; }

        [DataMember(Name="categoryCode")]
        public string CategoryCode { get; set; }

        /// <summary>
        /// Carried as a nullable int, not a bool, so the payload's numeric flag passes through
        /// unchanged.
        /// </summary>
        [DataMember(Name="isDownloadable")]
        public int? IsDownloadable { get; set; }

        [DataMember(Name="size")]
        public long? Size { get; set; }

        /// <summary>
        /// Like UpdatedAt, this is a plain field with no DataMember, so DataContract serialization
        /// skips it.
        /// </summary>
        public int? RetentionPeriod;
    }
}
