/*
 * Binds toolbar buttons and a page slider to one IDocumentViewer and keeps them in step with it.
 * Each user action first checks IsUIEnabled. If no viewer is bound or the viewer reports it is
 * updating, a waiting toast is shown instead. Otherwise the matching viewer Click method or
 * SlidePage is called and the idle timer restarts. PageChanged events from the viewer come back
 * through the dispatcher into the page text and slider, a three-second timer hides the control
 * when idle, and every visibility change is mirrored onto RelatedControls.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf.DocViewer
{
    /// <summary>
    /// DocViewController.xaml 的互動邏輯
    /// </summary>
    public partial class DocViewController : UserControl
    {
        /// <summary>
        /// Shared by all instances; each try block below logs a viewer call that throws at warning
        /// level instead of letting it escape the event handler.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DocViewController));

        /// <summary>
        /// True from DragStarted to DragCompleted; while set, ValueChanged sends nothing, so a drag
        /// yields one SlidePage call with the final position rather than one per step.
        /// </summary>
        private bool _sldDragging = false;

        /// <summary>
        /// 被綁定操作的coViewer
        /// </summary>
        public IDocumentViewer Viewer { get; protected set; }

        /// <summary>
        /// 使用者控制項閒置時自動關閉的Timer
        /// </summary>
        public System.Windows.Forms.Timer TimerForVanish { get; private set; }

        /// <summary>
        /// 與本控制項同步顯示/隱藏的控制項
        /// </summary>
        public readonly ICollection<Control> RelatedControls = new List<Control>();

        /// <summary>
        /// 是否顯示處理中訊息（按下Uit按鈕等
        /// </summary>
        public bool IsShowWaitingByUserControl { get; set; }

        /// <summary>
        /// 用於判定是否允許使用者操作
        /// </summary>
        public bool IsUIEnabled
        {
            get
            {
                // False before Initialize, after Initialize(null), and while the viewer is still
                // busy with an earlier request; the buttons and ValueChanged use it to refuse new
                // requests.
                return Viewer != null && !Viewer.IsUpdating();
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DocViewController()
        {
            InitializeComponent();

            TimerForVanish = new System.Windows.Forms.Timer();
            // After 3000 ms with no accepted action the control is hidden. The Tick handler stops
            // the timer, so it fires once per Start, and the Hidden change then runs
            // UserControl_IsVisibleChanged, which hides RelatedControls too.
            TimerForVanish.Interval = 3000;
            TimerForVanish.Tick += (s, e) => { Visibility = System.Windows.Visibility.Hidden; TimerForVanish.Stop(); };

            // Off by default, so the fit buttons then call the viewer without showing the waiting
            // toast first.
            IsShowWaitingByUserControl = false;
        }

        /// <summary>
        /// UserControlをViewerに関連付けます。
        /// </summary>
        /// <param name="viewer">UserControlが操作する対象となるIDocumentViewer</param>
        public void Initialize(IDocumentViewer viewer)
        {
            // Detaching from the old viewer before replacing it also keeps a second Initialize
            // from delivering events from two viewers to this control.
            if (Viewer != null)
            {
                // ハンドラを解除しないとリークする。
                Viewer.PageChanged -= Viewer_PageChanged;
                Viewer.DocumentClosed -= Viewer_Disposeed;
                Viewer.ViewerEvent -= Viewer_EventRaised;
            }

            // Stored before the null check, so Initialize(null) detaches as well: Viewer becomes
            // null and IsUIEnabled turns false.
            Viewer = viewer;

            if (viewer == null)
            {
                return;
            }

            //イベントハンドラを接続する。
            Viewer.PageChanged += Viewer_PageChanged;
            Viewer.DocumentClosed += Viewer_Disposeed;
            Viewer.ViewerEvent += Viewer_EventRaised;

            //タイマーをセットする。
            TimerForVanish.Start();
        }

        /// <summary>
        /// 表示ページを着せ替えます。
        /// </summary>
        /// <param name="e">表示するページの情報</param>
        private void UpdatePageView(ViewerPageChangedEventArgs e = null)
        {
            // With no arguments the numbers are read from the viewer itself; with arguments the
            // event's values are used as given.
            int currentPageNum = e == null ? Viewer.GetCurrentPage() : e.currentPageNum;
            int totalPageNum = e == null ? Viewer.GetTotalPage() : e.totalPageNum;
            this.txtPage.Text = $"{currentPageNum}/{totalPageNum}";

            // ページゲージを更新
            sldPage.ValueChanged -= sldPage_ValueChanged;
            // The slider is zero-based: page 3 of 10 shows "3/10" and gives Maximum 9 and Value 2.
            // ValueChanged is detached around these assignments so moving the slider here does not
            // send a SlidePage request back to the viewer that just reported the change.
            sldPage.Maximum = (totalPageNum - 1);
            sldPage.Value = (currentPageNum - 1);
            sldPage.ValueChanged += sldPage_ValueChanged;
        }

        /// <summary>
        /// ユーザーが操作した時にタイマーをリセットして再開します
        /// </summary>
        private void ResetVanishTimer()
        {
            // Stopping before starting restarts the full 3000 ms interval, so the control stays
            // visible three seconds after the last accepted action.
            TimerForVanish.Stop();
            TimerForVanish.Start();
        }

        /// <summary>
        /// ページ移動された時の対応
        /// </summary>
        /// <param name="sender">呼出人</param>
        /// <param name="e">変更したページ情報</param>
        private void Viewer_PageChanged(object sender, ViewerPageChangedEventArgs e)
        {
            // Invoke runs the update on the control's dispatcher thread and waits for it, so
            // PageChanged may be raised from any thread.
            this.Dispatcher.Invoke(() => { UpdatePageView(e); });
        }

        /// <summary>
        /// ロード完了されたときの対応
        /// </summary>
        /// <param name="sender">呼出人</param>
        /// <param name="e">引数</param>
        private void Viewer_OnLoadCompleted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// ビュアー破棄されたときの対応
        /// </summary>
        /// <param name="sender">呼出人</param>
        /// <param name="e">引数</param>
        private void Viewer_Disposeed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// ビュアーで発生した該当な事件を受け取り、アプリのWINDOWを前に持っていきます。
        /// </summary>
        /// <param name="sender">呼出人</param>
        /// <param name="e">引数</param>
        private void Viewer_EventRaised(object sender, ViewerEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                // Any viewer event closes the latest waiting toast; since ShowWaiting gives it no
                // timeout, this is how a toast from a fit button or a refused request goes away.
                ToastWindow.CloseLatest();

                // The cast requires the host window to be a BspfDocumentViewerWindow, and with no
                // host the next line throws. Setting Topmost true then straight back to false
                // brings the window to the front without leaving it pinned above others.
                var window = (BspfDocumentViewerWindow)System.Windows.Window.GetWindow(this);
                window.Topmost = true; window.Topmost = false;
            });
        }

        /// <summary>
        /// ZoomInボタン押された
        /// </summary>
        /// <param name="sender">呼出人</param>
        /// <param name="e">引数</param>
        private void btnZoomIn_Click(object sender, RoutedEventArgs e)
        {
            // A refused click shows the shared waiting toast, which is reused if already open, and
            // neither calls the viewer nor restarts the idle timer.
            if (!IsUIEnabled)
            {
                ToastWindow.ShowWaiting();
                return;
            }

            try
            {
                // If the viewer throws, the exception is logged below, the event stays unhandled
                // and the timer is not restarted.
                Viewer.ClickZoomInBtn();
                // イベントルーティング中断
                e.Handled = true;

                ResetVanishTimer();
            }
            catch (Exception ex)
            {
                Logger.Warn($"User request is failure.", ex);
            }
        }

        /// <summary>
        /// ZoomOutボタン押された
        /// </summary>
        /// <param name="sender">呼出人</param>
        /// <param name="e">引数</param>
        private void btnZoomOut_Click(object sender, RoutedEventArgs e)
        {
            if (!IsUIEnabled)
            {
                ToastWindow.ShowWaiting();
                return;
            }

            try
            {
                Viewer.ClickZoomOutBtn();
                // イベントルーティング中断
                e.Handled = true;

                ResetVanishTimer();
            }
            catch (Exception ex)
            {
                Logger.Warn($"User request is failure.", ex);
            }
        }

        /// <summary>
        /// FitPageボタン押された
        /// </summary>
        /// <param name="sender">呼出人</param>
        /// <param name="e">引数</param>
        private void btnFitPage_Click(object sender, RoutedEventArgs e)
        {
            if (!IsUIEnabled)
            {
                ToastWindow.ShowWaiting();
                return;
            }

            try
            {
                // Only the three fit buttons show the toast before the call when this flag is set;
                // it stays open until CloseLatest runs, for example on a ViewerEvent.
                if (IsShowWaitingByUserControl)
                {
                    ToastWindow.ShowWaiting();
                }

                Viewer.ClickFitPageBtn();
                // イベントルーティング中断
                e.Handled = true;

                ResetVanishTimer();
            }
            catch (Exception ex)
            {
                Logger.Warn($"User request is failure.", ex);
            }
        }

        /// <summary>
        /// FitWidthボタン押された
        /// </summary>
        /// <param name="sender">呼出人</param>
        /// <param name="e">引数</param>
        private void btnFitWidth_Click(object sender, RoutedEventArgs e)
        {
            if (!IsUIEnabled)
            {
                ToastWindow.ShowWaiting();
                return;
            }

            try
            {
                if (IsShowWaitingByUserControl)
                {
                    ToastWindow.ShowWaiting();
                }

                Viewer.ClickFitWidthBtn();
                // イベントルーティング中断
                e.Handled = true;

                ResetVanishTimer();
            }
            catch (Exception ex)
            {
                Logger.Warn($"User request is failure.", ex);
            }
        }

        /// <summary>
        /// FitHeightボタン押された
        /// </summary>
        /// <param name="sender">呼出人</param>
        /// <param name="e">引数</param>
        private void btnFitHeight_Click(object sender, RoutedEventArgs e)
        {
            if (!IsUIEnabled)
            {
                ToastWindow.ShowWaiting();
                return;
            }

            try
            {
                if (IsShowWaitingByUserControl)
                {
                    ToastWindow.ShowWaiting();
                }

                Viewer.ClickFitHeightBtn();
                // イベントルーティング中断
                e.Handled = true;

                ResetVanishTimer();
            }
            catch (Exception ex)
            {
                Logger.Warn($"User request is failure.", ex);
            }
        }

        /// <summary>
        /// 上部ページへを移る
        /// </summary>
        /// <param name="sender">呼出人</param>
        /// <param name="e">引数</param>
        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            // The page display is not updated here; it changes later when the viewer raises
            // PageChanged.
            if (!IsUIEnabled)
            {
                ToastWindow.ShowWaiting();
                return;
            }

            try
            {
                Viewer.ClickPrevPageBtn();
                // イベントルーティング中断
                e.Handled = true;

                ResetVanishTimer();
            }
            catch (Exception ex)
            {
                Logger.Warn($"User request is failure.", ex);
            }
        }

        /// <summary>
        /// 次のページへ移す
        /// </summary>
        /// <param name="sender">呼出人</param>
        /// <param name="e">引数</param>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (!IsUIEnabled)
            {
                ToastWindow.ShowWaiting();
                return;
            }

            try
            {
                Viewer.ClickNextPageBtn();
                // イベントルーティング中断
                e.Handled = true;

                ResetVanishTimer();
            }
            catch (Exception ex)
            {
                Logger.Warn($"User request is failure.", ex);
            }
        }
        /// <summary>
        /// SLIDERの値が変った
        /// </summary>
        /// <param name="sender">呼出人</param>
        /// <param name="e">引数</param>
        private async void sldPage_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // 画面は有効なモード下じゃない場合、何もしない
            if (!IsUIEnabled || e.Handled)
            {
                // Ignored while the viewer is busy; unlike the buttons, a slider move shows no
                // waiting toast.
                return;
            }

            // ドラッグ中SLIDERはここでPORCESSしない。
            if (_sldDragging)
            {
                // Intermediate values during a drag are skipped; DragCompleted sends the final
                // one.
                return;
            }

            try
            {
                // Converts back to a one-based page: slider value 2 becomes page 3, and a
                // fractional value such as 4.7 is truncated to 4, giving page 5.
                int page = (int)e.NewValue + 1;

                Viewer.SlidePage(page);
                // イベントルーティング中断
                e.Handled = true;

                ResetVanishTimer();
            }
            catch (Exception ex)
            {
                Logger.Warn($"User slider request is failure.", ex);
            }
        }

        /// <summary>
        /// SLIDERドラッグが終わった
        /// </summary>
        /// <param name="sender">呼出人</param>
        /// <param name="e">引数</param>
        private async void sldPage_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            try
            {
                // The flag is cleared first so later ValueChanged events act again. The page comes
                // from the slider's final value, and this path sends it without checking
                // IsUIEnabled.
                _sldDragging = false;
                int page = (int)sldPage.Value + 1;
                Viewer.SlidePage(page);
                // イベントルーティング中断
                e.Handled = true;

                ResetVanishTimer();
            }
            catch (Exception ex)
            {
                Logger.Warn($"User slider request is failure.", ex);
            }
        }

        /// <summary>
        /// SLIDERドラッグが始まった
        /// </summary>
        /// <param name="sender">呼出人</param>
        /// <param name="e">引数</param>
        private void sldPage_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            try
            {
                // The idle timer is paused for the whole drag so the control cannot vanish
                // mid-drag; DragCompleted restarts it through ResetVanishTimer, unless SlidePage
                // throws first.
                _sldDragging = true;
                // ドラッグ中制限時間検査をしない。
                TimerForVanish.Stop();
            }
            catch (Exception ex)
            {
                Logger.Warn($"User slider request is failure.", ex);
            }
        }

        /// <summary>
        /// 可視性の変更の処理
        /// </summary>
        /// <param name="sender">呼出人</param>
        /// <param name="e">引数</param>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Also runs when an ancestor changes visibility, since IsVisible depends on the visual
            // tree. While hidden the timer is stopped; showing the control restarts it with a
            // fresh three seconds.
            if (!IsVisible)
            {
                TimerForVanish.Stop();
                foreach (var control in RelatedControls)
                {
                    control.Visibility = System.Windows.Visibility.Hidden;
                }

                return;
            }

            foreach (var control in RelatedControls)
            {
                control.Visibility = System.Windows.Visibility.Visible;
            }
            TimerForVanish.Start();
        }

        /// <summary>
        /// Visibilityを反転させる
        /// </summary>
        public void ToggleVisibility()
        {
            // IsVisible is false whenever an ancestor is hidden, so in that case this sets Visible
            // even though nothing appears until the ancestor is shown.
            if (IsVisible)
            {
                Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// Config設定ウインドウを表示
        /// </summary>
        private void OpenConfigWindow()
        {
            // Opens a modal dialog owned by this control's window and filled from the viewer's
            // current settings; Viewer must be bound or GetViewerConfig throws.
            var window = new ParameterConfigWindow();

            window.Initialize(Viewer.GetViewerConfig());

            window.Owner = System.Windows.Window.GetWindow(this);
            window.ShowDialog();
        }

        /// <summary>
        /// ページ番号選択したページへBUTTOON
        /// </summary>
        /// <param name="sender">呼出人</param>
        /// <param name="e">引数</param>
        private void txtPage_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// ページ番号選択したページへBUTTOON
        /// </summary>
        /// <param name="sender">呼出人</param>
        /// <param name="e">引数</param>
        private void txtPage_TouchUp(object sender, TouchEventArgs e)
        {
        }
    }
}
