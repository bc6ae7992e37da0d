/*
 * An Image control that shows frames rendered by an engine a subclass supplies. On Loaded it
 * downloads DocumentUrl, initializes the engine with the configured heap size and the control's
 * current size, hands over the bytes with the URL's file name, and opens the document.
 * DocumentLoaded and PageChanged are raised only if the open succeeds. Engine operations run off
 * the UI thread through Run, which keeps a shared counter that IsUpdating reads. The button
 * methods wrap these operations and raise PageChanged after each success. Frames and password
 * requests arrive through callbacks the subclasses register, and are brought onto the UI thread
 * here.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf.DocViewer
{
    /// <summary>
    /// 文書を表示するビューア（描画エンジンが返すフレームを表示する）。
    /// 読み込み時に <see cref="DocumentUrl"/> の文書を取得して開く。エンジンへの操作はサブクラスが実装する。
    /// </summary>
    public abstract class BaseViewer : Image, IDocumentViewer
    {
        /// <summary>
        /// Counts the engine operations currently in flight. It is changed only through
        /// Interlocked, so overlapping Run calls on different threads keep the count correct.
        /// </summary>
        private int updating;
        private ViewerConfig config = new ViewerConfig();

        public event EventHandler DocumentLoaded;
        public event EventHandler<ViewerPageChangedEventArgs> PageChanged;
        public event EventHandler DocumentClosed;
        public event EventHandler PasswordProtectedEvent;
        public event EventHandler<ViewerEventArgs> ViewerEvent;

        /// <summary>
        /// 表示する文書のURL
        /// </summary>
        public string DocumentUrl { get; set; }

        protected BaseViewer()
        {
            // Each frame is shown at its own pixel size instead of being scaled to fit the
            // control.
            Stretch = Stretch.None;
            // This runs on every Loaded event, so each one downloads and opens the document again.
            Loaded += async (s, e) => await LoadDocumentAsync();
        }

        private async Task LoadDocumentAsync()
        {
            byte[] data;
            using (var client = new WebClient())
            {
                data = await client.DownloadDataTaskAsync(DocumentUrl);
            }
            // Math.Max keeps both sizes at least 1. For example, a control with ActualWidth 0
            // gives the engine a width of 1.
            Initialize(config.HeapMemSize, Math.Max(1, (int)ActualWidth), Math.Max(1, (int)ActualHeight));
            // The file name is the last segment of the URL path. A path ending in
            // /docs/report.xlsx yields report.xlsx, and any query string is not part of
            // AbsolutePath.
            SetDocumentFile(data, Path.GetFileName(new Uri(DocumentUrl).AbsolutePath));
            await OpenAndNotifyAsync();
        }

        private async Task OpenAndNotifyAsync()
        {
            // Both events depend on the engine reporting a successful open, and PageChanged reads
            // the page numbers only after that.
            if (await OpenDocumentAsync())
            {
                DocumentLoaded?.Invoke(this, EventArgs.Empty);
                RaisePageChanged();
            }
        }

        public abstract void Initialize(int heapSize, int width, int height);
        public abstract void CleanUp();
        public abstract bool SetDocumentFile(byte[] data, string fileName);
        public abstract bool SetDocumentPassword(string password);
        public abstract bool InitFontPath(string path);
        public abstract int GetCurrentPage();
        public abstract int GetTotalPage();
        public abstract int GetZoomParcent();
        public abstract int GetHeight();
        public abstract int GetWidth();
        protected abstract bool OpenDocument();
        protected abstract bool NextPage();
        protected abstract bool PrevPage();
        /// <summary>ページ番号は1から。</summary>
        protected abstract bool MovePage(int page);
        protected abstract bool ChangeZoomParcent(int zoomParcent);
        protected abstract bool FitPage();
        protected abstract bool FitHeight();
        protected abstract bool FitWidth();
        protected abstract bool ChangeScreenSize(int width, int height);

        /// <summary>
        /// エンジンの処理を別スレッドで実行する。実行中は <see cref="IsUpdating"/> が true。
        /// </summary>
        private async Task<bool> Run(Func<bool> operation)
        {
            // The counter goes up before the work is queued and down in finally, so it returns to
            // its old value even when the operation throws. The exception still reaches the
            // awaiting caller.
            System.Threading.Interlocked.Increment(ref updating);
            try
            {
                // Task.Run moves the engine call to a thread-pool thread. That is why frame
                // callbacks must go through Dispatcher.Invoke in UpdateScreenFromByte.
                return await Task.Run(operation);
            }
            finally
            {
                System.Threading.Interlocked.Decrement(ref updating);
            }
        }

        /// <summary>
        /// Each public async method sends one protected engine operation through Run, so every one
        /// of them counts toward IsUpdating.
        /// </summary>
        public Task<bool> OpenDocumentAsync() { return Run(OpenDocument); }
        public Task<bool> NextPageAsync() { return Run(NextPage); }
        public Task<bool> PrevPageAsync() { return Run(PrevPage); }
        public Task<bool> MovePageAsync(int page) { return Run(() => MovePage(page)); }
        public Task<bool> ChangeZoomParcentAsync(int zoomParcent) { return Run(() => ChangeZoomParcent(zoomParcent)); }
        public Task<bool> FitPageAsync() { return Run(FitPage); }
        public Task<bool> FitHeightAsync() { return Run(FitHeight); }
        public Task<bool> FitWidthAsync() { return Run(FitWidth); }
        public Task<bool> ChangeScreenSizeAsync(int width, int height) { return Run(() => ChangeScreenSize(width, height)); }

        public bool IsUpdating()
        {
            return updating > 0;
        }

        /// <summary>
        /// エンジンが描画したフレーム（BGRA32、幅×高さ）を表示する。
        /// </summary>
        public void UpdateScreenFromByte(byte[] imageData)
        {
            // Invoke blocks the calling engine thread until the frame is set. GetWidth and
            // GetHeight inside the lambda are read on the UI thread.
            Dispatcher.Invoke(() =>
            {
                int width = GetWidth(), height = GetHeight();
                // A buffer shorter than width × height × 4 bytes is not drawn; an 800×600 frame
                // needs 1,920,000 bytes. ViewerEvent fires with the raw data whether or not the
                // frame was drawn.
                if (width > 0 && height > 0 && imageData.Length >= width * height * 4)
                {
                    // The stride is width × 4 because each Bgra32 pixel takes four bytes. At 96
                    // DPI one pixel equals one device-independent unit.
                    Source = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, imageData, width * 4);
                }
                ViewerEvent?.Invoke(this, new ViewerEventArgs { imageData = imageData });
            });
        }

        /// <summary>
        /// 文書がパスワードで保護されている。パスワードを入力させて開き直す（キャンセルなら開かない）。
        /// </summary>
        public void NotifyPasswordProtected()
        {
            // The event is raised on the calling thread. The dialog is queued with BeginInvoke, so
            // the engine's callback returns without waiting for the user.
            PasswordProtectedEvent?.Invoke(this, EventArgs.Empty);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var dialog = new PasswordDialog { Owner = Window.GetWindow(this) };
                dialog.SetPasswordCallback(async password =>
                {
                    if (password == null) return;
                    // The result of setting the password is not checked. Success is judged only by
                    // whether the reopen succeeds.
                    SetDocumentPassword(password);
                    await OpenAndNotifyAsync();
                });
                dialog.ShowDialog();
            }));
        }

        /// <summary>
        /// The config is read at the next load for the heap size and at each zoom click for the
        /// step. To affect the heap size it must be set before Loaded.
        /// </summary>
        public void SetViewerConfig(ViewerConfig config) { this.config = config; }

        public ViewerConfig GetViewerConfig() { return config; }

        private void RaisePageChanged()
        {
            PageChanged?.Invoke(this, new ViewerPageChangedEventArgs { currentPageNum = GetCurrentPage(), totalPageNum = GetTotalPage() });
        }

        /// <summary>
        /// PageChanged is raised only when the awaited operation returns true.
        /// </summary>
        private async void RunAndNotify(Func<Task<bool>> operation)
        {
            if (await operation())
            {
                RaisePageChanged();
            }
        }

        public void ClickCloseBtn()
        {
            CleanUp();
            // Raised after the window's closing handler has returned, where Close() is allowed again.
            Dispatcher.BeginInvoke(new Action(() => DocumentClosed?.Invoke(this, EventArgs.Empty)));
        }

        public void ClickNextPageBtn() { RunAndNotify(NextPageAsync); }
        public void ClickPrevPageBtn() { RunAndNotify(PrevPageAsync); }
        public void SlidePage(int p) { RunAndNotify(() => MovePageAsync(p)); }
        /// <summary>
        /// The step is ZoomRatio × 100, truncated to an integer. With ZoomRatio 0.25 and the engine
        /// at 100, zoom in requests 125 and zoom out requests 75. No bound is applied here.
        /// </summary>
        public void ClickZoomInBtn() { RunAndNotify(() => ChangeZoomParcentAsync(GetZoomParcent() + (int)(config.ZoomRatio * 100))); }
        public void ClickZoomOutBtn() { RunAndNotify(() => ChangeZoomParcentAsync(GetZoomParcent() - (int)(config.ZoomRatio * 100))); }
        public void ClickFitPageBtn() { RunAndNotify(FitPageAsync); }
        public void ClickFitHeightBtn() { RunAndNotify(FitHeightAsync); }
        public void ClickFitWidthBtn() { RunAndNotify(FitWidthAsync); }
    }
}
