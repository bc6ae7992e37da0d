/*
 * Adapts a non-PDF rendering engine to BaseViewer. Initialize creates the engine with the heap
 * size and screen size, connects its frame and password callbacks to the base class, and starts a
 * 50 ms dispatcher timer that drives the engine's queued work on the UI thread. Every other
 * override passes its arguments straight to the engine and returns its result. Initialize must run
 * before any of them, because the engine field is null until then.
 */
using System;
using System.Windows.Threading;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf.DocViewer
{
    /// <summary>
    /// PDF以外の文書ビューア（<see cref="DocumentViewer.DocViewer"/> に処理を渡す）
    /// </summary>
    public class AcsDocumentViewer : BaseViewer
    {
        private global::DocumentViewer.DocViewer viewer;
        /// <summary>開いている間、エンジンが溜めたページ画像の要求を処理させる。</summary>
        private DispatcherTimer timer;

        public override void Initialize(int heapSize, int width, int height)
        {
            // The same heap size is given for both of the engine's first two parameters.
            viewer = new global::DocumentViewer.DocViewer(heapSize, heapSize, width, height);
            viewer.SetUpdateScreenFromStreamToApp(UpdateScreenFromByte);
            viewer.SetNotifyFilePasswordProtectedDelegate(NotifyPasswordProtected);
            timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
            // Each tick runs CheckTimer and then OnTimer on the UI thread, and ticks continue
            // until CleanUp stops the timer.
            timer.Tick += (s, e) => { viewer.CheckTimer(); viewer.OnTimer(); };
            timer.Start();
        }

        public override void CleanUp()
        {
            // The timer is stopped before the engine is released, so no later tick calls into a
            // released engine. The null checks make a call before Initialize do nothing.
            timer?.Stop();
            viewer?.Cleanup();
        }
        public override bool SetDocumentFile(byte[] data, string fileName) { return viewer.SetDocumentFile(data, fileName); }
        public override bool SetDocumentPassword(string password) { return viewer.SetPassword(password); }
        public override bool InitFontPath(string path) { return viewer.InitFontPath(path); }
        public override int GetCurrentPage() { return viewer.GetCurrentPage(); }
        public override int GetTotalPage() { return viewer.GetTotalPage(); }
        public override int GetZoomParcent() { return viewer.GetZoomParcent(); }
        public override int GetHeight() { return viewer.GetHeight(); }
        public override int GetWidth() { return viewer.GetWidth(); }
        protected override bool OpenDocument() { return viewer.OpenDocument(); }
        protected override bool NextPage() { return viewer.NextPage(); }
        protected override bool PrevPage() { return viewer.PrevPage(); }
        /// <summary>
        /// The 1-based page from BaseViewer reaches this engine unchanged, unlike the PDF adapter,
        /// which subtracts one.
        /// </summary>
        protected override bool MovePage(int page) { return viewer.MovePage(page); }
        protected override bool ChangeZoomParcent(int zoomParcent) { return viewer.ChangeZoomParcent(zoomParcent); }
        protected override bool FitPage() { return viewer.SetFitPage(); }
        protected override bool FitHeight() { return viewer.SetFitHeight(); }
        protected override bool FitWidth() { return viewer.SetFitWidth(); }
        protected override bool ChangeScreenSize(int width, int height) { return viewer.ChangeScreenSize(width, height); }
    }
}
