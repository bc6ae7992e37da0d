/*
 * Adapts a PDF rendering engine to BaseViewer by forwarding each call to it. Unlike the non-PDF
 * adapter, the engine is built from the screen size alone. Its frame and password callbacks are
 * registered before its own Initialize receives the heap size. No timer drives this engine.
 */
using PDFViewer;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf.DocViewer
{
    /// <summary>
    /// PDFの文書ビューア（<see cref="PdfViewer"/> に処理を渡す）
    /// </summary>
    public class AcsPdfViewer : BaseViewer
    {
        private PdfViewer viewer;

        public override void Initialize(int heapSize, int width, int height)
        {
            viewer = new PdfViewer(width, height);
            viewer.SetUpdateScreenFromStreamToApp(UpdateScreenFromByte);
            viewer.SetNotifyFilePasswordProtectedDelegate(NotifyPasswordProtected);
            viewer.Initialize(heapSize);
        }

        /// <summary>
        /// The null-conditional call makes CleanUp before Initialize a no-op instead of throwing.
        /// </summary>
        public override void CleanUp() { viewer?.Cleanup(); }
        public override bool SetDocumentFile(byte[] data, string fileName) { return viewer.SetDocumentFile(data, fileName); }
        public override bool SetDocumentPassword(string password) { return viewer.SetPassword(password); }
        public override bool InitFontPath(string path) { return viewer.InitFontPath(path); }
        /// <summary>
        /// The current page is read from a property rather than through a method as in the other
        /// adapter.
        /// </summary>
        public override int GetCurrentPage() { return viewer.CurrentPage; }
        public override int GetTotalPage() { return viewer.GetTotalPage(); }
        public override int GetZoomParcent() { return viewer.GetZoomParcent(); }
        public override int GetHeight() { return viewer.GetHeight(); }
        public override int GetWidth() { return viewer.GetWidth(); }
        protected override bool OpenDocument() { return viewer.OpenDocument(); }
        protected override bool NextPage() { return viewer.NextPage(); }
        protected override bool PrevPage() { return viewer.PrevPage(); }
        /// <summary>
        /// BaseViewer numbers pages from 1 but this engine is given page - 1. For example, moving
        /// to page 3 asks the engine for 2, and page 1 asks for 0.
        /// </summary>
        protected override bool MovePage(int page) { return viewer.MovePage(page - 1); }
        protected override bool ChangeZoomParcent(int zoomParcent) { return viewer.ChangeZoomParcent(zoomParcent); }
        protected override bool FitPage() { return viewer.SetFitPage(); }
        protected override bool FitHeight() { return viewer.SetFitHeight(); }
        protected override bool FitWidth() { return viewer.SetFitWidth(); }
        protected override bool ChangeScreenSize(int width, int height) { return viewer.ChangeScreenSize(width, height); }
    }
}
