/*
 * Hosts a document viewer in a window. The first size change picks a PDF viewer or a general
 * viewer from DocumentUrl's extension. Loaded then passes the URL to that viewer, places it in
 * DocViewerPanel and hands it to the controller. The toolbar click handlers forward to the viewer
 * through IDocumentViewer. Closing first asks the viewer to close, and the viewer's DocumentClosed
 * event restores the window, brings the main window forward and closes this one. DocumentUrl must
 * be set before the window is shown, because the viewer type is chosen from it on the first size
 * change.
 */
using Com.Pelvitia.Bspf.Lib.ControlWpf.DocViewer;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf
{
    public partial class BspfDocumentViewerWindow : Window
    {
        /// <summary>
        /// Concrete viewer control, created on the first size change and null until then;
        /// IsWindowClosable and Window_SizeChanged both test for that null.
        /// </summary>
        private BaseViewer ViewerWindow;
        /// <summary>
        /// The same instance as ViewerWindow, seen through IDocumentViewer; it is assigned only in
        /// Window_Loaded, so the button handlers below depend on Loaded having run.
        /// </summary>
        private IDocumentViewer ViewerIF;

        /// <summary>
        /// Path or URL of the document; it is read both to choose the viewer type and to pass to
        /// the viewer.
        /// </summary>
        public string DocumentUrl { get; set; }

        // ==================================================
        // コンストラクタ
        // ==================================================
        public BspfDocumentViewerWindow()
        {
            InitializeComponent();
        }

        // ==================================================
        // UIイベントハンドラ：Window::Loaded
        // ==================================================
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // ViewerWindow is dereferenced without a null check, so this relies on
            // Window_SizeChanged having created it during the first layout pass, before Loaded.
            ViewerWindow.DocumentUrl = DocumentUrl;

            // PDFビューア/文書ビューア クローズイベントハンドラ
            ViewerWindow.DocumentClosed += DocumentClosed;

            // 画面にPDFビューア/文書ビューアのインスタンスを描画
            this.DocViewerPanel.Children.Add(ViewerWindow);

            // PDFビューア/文書ビューアのインスタンスをIFに設定
            ViewerIF = (IDocumentViewer)ViewerWindow;

            // PDFビューア/文書ビューアのコントローラ初期化
            controller.Initialize(ViewerIF);
            controller.RelatedControls.Add(this.btnClose);

            // DocumentClosed later dismisses a toast with ToastWindow.CloseLatest.
            ToastWindow.ShowWaiting();
        }

        // ==================================================
        // ウィンドウクローズ可否
        // ==================================================
        public bool IsWindowClosable
        {
            get
            {
                // True when no viewer exists yet or the viewer reports no update in progress;
                // while an update runs it returns false.
                return ViewerWindow == null || !ViewerWindow.IsUpdating();
            }
        }

        // ==================================================
        // UIイベントハンドラ：Close クリックイベント
        // ==================================================
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Close() raises Window_Closing, so the viewer gets ClickCloseBtn before the window
            // goes away.
            Close();
        }

        // ==================================================
        // UIイベントハンドラ：次ページ 左 クリックイベント
        // ==================================================
        private void NextPage_Click(object sender, RoutedEventArgs e)
        {
            ViewerIF.ClickNextPageBtn();
        }

        // ==================================================
        // UIイベントハンドラ：前ページ 右 クリックイベント
        // ==================================================
        private void PrevPage_Click(object sender, RoutedEventArgs e)
        {
            ViewerIF.ClickPrevPageBtn();
        }

        // ==================================================
        // UIイベントハンドラ：拡大 クリックイベント
        // ==================================================
        private void ZoomIn_Click(object sender, RoutedEventArgs e)
        {
            ViewerIF.ClickZoomInBtn();
        }

        // ==================================================
        // UIイベントハンドラ：縮小 クリックイベント
        // ==================================================
        private void ZoomOut_Click(object sender, RoutedEventArgs e)
        {
            ViewerIF.ClickZoomOutBtn();
        }

        // ==================================================
        // UIイベントハンドラ：ページサイズ クリックイベント
        // ==================================================
        private void FitPage_Click(object sender, RoutedEventArgs e)
        {
            ViewerIF.ClickFitPageBtn();
        }

        // ==================================================
        // UIイベントハンドラ：高さ クリックイベント
        // ==================================================
        private void FitHeight_Click(object sender, RoutedEventArgs e)
        {
            ViewerIF.ClickFitHeightBtn();
        }

        // ==================================================
        // UIイベントハンドラ：幅 クリックイベント
        // ==================================================
        private void FitWidth_Click(object sender, RoutedEventArgs e)
        {
            ViewerIF.ClickFitWidthBtn();
        }

        // ==================================================
        // UIイベントハンドラ：ビューアサイズの変更
        // ==================================================
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only the first size change creates the viewer; later resizes keep the existing
            // instance.
            if (ViewerWindow == null)
            {
                initViewer(DocumentUrl);
            }
        }

        // ==================================================
        // UIイベントハンドラ：ビューアクローズ
        // ==================================================
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // While the controller reports its UI as disabled, the close is cancelled and the
            // waiting toast is shown again, so the window stays open.
            if (!controller.IsUIEnabled)
            {
                ToastWindow.ShowWaiting();
                e.Cancel = true;
                return;
            }

            // The viewer is told to close through its interface; e.Cancel stays false here, so
            // this close goes ahead.
            ViewerIF.ClickCloseBtn();
        }

        // ==================================================
        // ビューアクローズ
        // ==================================================
        private void DocumentClosed(Object sender, EventArgs eventArgs)
        {
            // Resets a minimized or maximized state and dismisses the latest toast before the
            // window is closed.
            WindowState = WindowState.Normal;
            ToastWindow.CloseLatest();
            // Switching Topmost on and straight back off raises the main window above others
            // without leaving it pinned on top.
            Application.Current.MainWindow.Topmost = true;
            Application.Current.MainWindow.Topmost = false;
            Close();
        }

        // ==================================================
        // PDF判定
        // ==================================================
        private Boolean IsPdf(String path)
        {
            // Case-sensitive suffix test: "a.pdf" gives true, while "A.PDF", null or "" give false
            // and fall to the general document viewer.
            return (!String.IsNullOrEmpty(path) && path.EndsWith(".pdf"));
        }

        // ==================================================
        // ビューア初期化
        // ==================================================
        private void initViewer(string path)
        {
            if (IsPdf(path))
            {
                ViewerWindow = new AcsPdfViewer();
            }
            else
            {
                ViewerWindow = new AcsDocumentViewer();
            }
        }

        // ==================================================
        // UIイベントハンドラ：マウスアップ
        // ==================================================
        private void Window_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Input that a child already handled is skipped, so only otherwise unhandled clicks
            // reveal the controller.
            if (e.Handled)
            {
                return;
            }

            if (!controller.IsVisible)
            {
                controller.Visibility = Visibility.Visible;
            }

            // The event is marked handled whether or not the controller was hidden, which stops it
            // from bubbling further.
            e.Handled = true;
        }

        // ==================================================
        // UIイベントハンドラ：タッチアップ
        // ==================================================
        private void Window_TouchUp(object sender, TouchEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }

            if (!controller.IsVisible)
            {
                controller.Visibility = Visibility.Visible;
            }
            // Follows the same rule as Window_MouseUp, for touch input.
            e.Handled = true;
        }

        /// <summary>
        /// btnCloseクリックイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // ビューアを閉じる
            this.Close();
        }
    }
}
