namespace Com.Pelvitia.Bspf.Lib.Cms {
    /// <summary>資材のタグ情報。</summary>
    public class ContentManifestTag {
        public string Value { get; set; }
        /// <summary>
        /// True for common tags; these are not bound to a user when persisted.
        /// </summary>
        public bool IsCommon { get; set; }
    }   // end class com.pelvitia.bspf.lib.cms.ContentManifestTag
}
