/*
 * Shows a short message in its own window, and when VisibleTime is set, closes it with a
 * dispatcher timer once that time has passed after loading. ShowToast creates a new window on each
 * call. ShowWaiting keeps at most one waiting window in the static CurrentWindow and returns the
 * open one on repeat calls. CloseLatest closes and clears that slot.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf
{
    /// <summary>
    /// 内容表示用のまま画面の上部に短期間にしか出さないトースト通知のようなものです。
    /// 一番簡単の使い方は ToastWindow.ShowToast によって呼び出すようになります。
    /// </summary>
    public partial class ToastWindow : Window
    {
        /// <summary>
        /// 表示した長さを定義するタイマ。
        /// </summary>
        private readonly DispatcherTimer Timer;

        /// <summary>
        /// 「InputText」プロパティのView側の定義。Viewの設定とはこの要素を設定することをよって行います。
        /// </summary>
        public string InputText
        {
            get => txtMain.Text;
            set => txtMain.Text = value;
        }

        /// <summary>
        /// テキストコントロールを取得する
        /// </summary>
        public System.Windows.Controls.TextBlock TextBlock
        {
            get => txtMain;
        }

        /// <summary>
        ///  出やすさPROPERTY（最短タイマ単位に、秒以下非対応）
        /// </summary>
        public TimeSpan? VisibleTime { get; set; }

        /// <summary>
        /// ウインドウ初期化もここで
        /// </summary>
        public ToastWindow()
        {
            InitializeComponent();

            Timer = new DispatcherTimer(DispatcherPriority.Normal);
        }

        /// <summary>
        /// ウインドウがロードされたら、メッセージを作成します。
        /// VisibleTimeに値が入っていれば、その時間が終了したらタイマーでウインドウを自動閉じる。
        /// </summary>
        /// <param name="sender">呼出人</param>
        /// <param name="e">引数</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A null VisibleTime leaves the window open until code closes it, as ShowWaiting does
            // by default.
            if (VisibleTime == null)
            {
                return;
            }

            // Timing starts at load, not construction; attaching Tick after Start still works
            // because ticks arrive later on this same dispatcher.
            Timer.Interval = (TimeSpan)VisibleTime;
            Timer.Start();
            Timer.Tick += (s, te) =>
            {
                Timer.Stop();
                this.Close();
            };
        }

        /// <summary>
        /// 汎用メッセージ表示ウインドウを表示する
        /// </summary>
        /// <param name="msg">表示するメッセージ</param>
        /// <param name="len">表示を継続する時間(省略可。1秒単位。)</param>
        public static ToastWindow ShowToast(string msg, TimeSpan? len = null)
        {
            var window = new ToastWindow { VisibleTime = len, InputText = msg };
            window.Show();

            return window;
        }

        /// <summary>
        /// 汎用メッセージ表示ウインドウを表示する
        /// </summary>
        /// <param name="len">表示を継続する時間(省略可。1秒単位。)</param>
        public static ToastWindow ShowWaiting(TimeSpan? len = null)
        {
            // A repeat call returns the open window unchanged, so a new len is ignored while one
            // is showing.
            if (CurrentWindow != null)
            {
                return CurrentWindow;
            }

            var window = ShowToast("処理中…", len);
            window.Closed += (s, e) =>
            {
                // Clears the slot only if it still holds this window, so an old window closing
                // cannot drop a newer one.
                if (CurrentWindow == window)
                {
                    CurrentWindow = null;
                }
            };
            return CurrentWindow = window;
        }

        //保存最暫く開いたウインドウ
        private static ToastWindow CurrentWindow;

        /// <summary>
        /// 保存最暫く開いたウインドウを閉じる
        /// </summary>
        public static ToastWindow CloseLatest()
        {
            if (CurrentWindow == null)
            {
                return null;
            }
            try
            {
                var window = CurrentWindow;
                window.Close();
                return window;
            }
            finally
            {
                // Cleared in finally so the slot is emptied even if Close throws.
                CurrentWindow = null;
            }
        }
    }
}
