/*
 * Result of one content download: the received archive file, its ETag and its content type.
 */
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

namespace Com.Pelvitia.Bspf.Lib.Cms.Dto {
    public class ContentDownloadingResult {
        public string ETag { get; set; }
        /// <summary>ダウンロードした資材のArchiveファイル。</summary>
        public System.IO.FileInfo Archive { get; set; }
        public ContentType ContentType { get; set; }
    }
}
