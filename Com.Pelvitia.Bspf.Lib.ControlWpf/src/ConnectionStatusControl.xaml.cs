/*
 * Shows the connection state as an online or offline icon plus a text label, updated when a
 * ConnectionCheckDaemon status event reaches ProcessConnectionStatusUpdated, and re-raises the
 * button click as IconClick.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Com.Pelvitia.Bspf.Lib.Resource.Resources;
using Com.Pelvitia.Bspf.Lib.Service.Daemon;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf
{
  /// <summary>
  /// ConnectionStatusControl.xaml の相互作用ロジック
  /// </summary>
  public partial class ConnectionStatusControl : UserControl
  {
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public ConnectionStatusControl()
    {
      InitializeComponent();
    }

    public bool IsOnline { get; protected set; }

    /// <summary>
    /// オフライン画像
    /// </summary>
    readonly ImageSource IMG_OFFLINE = new BitmapImage(new Uri("../../Resources/icon_conn_offline.png", UriKind.Relative));

    /// <summary>
    /// オンライン画像
    /// </summary>
    readonly ImageSource IMG_ONLINE = new BitmapImage(new Uri("../../Resources/icon_conn_online.png", UriKind.Relative));

    /// <summary>
    /// オフライン画像クリック時のイベント
    /// </summary>
    public event EventHandler IconClick;

    /// <summary>
    /// 接続状態画像表示更新
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void ProcessConnectionStatusUpdated(object sender, EventArgs e)
    {
      // Events from any other sender are ignored, so the icon and label keep their last state.
      var ccd = sender as ConnectionCheckDaemon;
      if (ccd == null) { return; }
      // Dispatcher.Invoke runs the update on the UI thread, so the event can be raised from a
      // non-UI thread; the caller waits until it finishes.
      this.Dispatcher.Invoke(() =>
      {
        // Starts with the offline label, and only the online branch replaces it.
        string statusLabel = ControlResources.Label_Offline;

        // 画像切り替え
        if (ccd.IsOnline)
        {
          this.rectSignal.Source = IMG_ONLINE;
          statusLabel = ControlResources.Label_Online;
        }
        else
        {
          this.rectSignal.Source = IMG_OFFLINE;
        }

        this.txtStatus.Content = statusLabel;

        this.IsOnline = ccd.IsOnline;
      });
    }

    /// <summary>
    /// オフライン画像クリック時のイベントを通知
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Button_Click(object sender, RoutedEventArgs e)
    {
      // Raised only when a handler is attached; this control becomes the sender, and the click's
      // RoutedEventArgs are passed on.
      if (this.IconClick != null)
        this.IconClick(this, e);
    }
  }
}
