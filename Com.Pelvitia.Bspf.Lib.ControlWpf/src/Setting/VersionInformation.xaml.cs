/*
 * A version page shows the display version and two check boxes that mirror context settings:
 * server connection, as the inverse of the offline flag, and virtual keyboard auto display. The
 * connection check box, the log-sending button and the notice label start collapsed. The check-box
 * handlers write straight into the settings as they fire, with no separate save step. Sending the
 * log starts an asynchronous logic object and shows a start message while it runs.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Com.Pelvitia.Bspf.Lib;
using Com.Pelvitia.Bspf.Lib.Logic;
using Com.Pelvitia.Bspf.Lib.Resource.Resources;
using Com.Pelvitia.Bspf.Lib.Util;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf.Setting
{
    public partial class VersionInformation : Page
    {
        /// <summary>
        /// BspfContextオブジェクトを取得します。
        /// </summary>
        public IBspfContext Context;

        /// <summary>
        /// バージョン情報画面コントロールのコンストラクタです。
        /// </summary>
        public VersionInformation()
        {
            InitializeComponent();

            this.chkServerConnection.Visibility = Visibility.Collapsed;
            this.btnSendApplicationLog.Visibility = Visibility.Collapsed;
            this.lbNotice.Visibility = Visibility.Collapsed;
        }

        public void Initialize(IBspfContext c)
        {
            Context = c;
            // バージョンの表示
            lbVersion.Content = SystemUtil.DisplayVersion;

            // 項目
            IBspfSettings conf = c.Settings;
            // The value is inverted: IsOffline true leaves the box unchecked, and false checks it.
            chkServerConnection.IsChecked = !conf.IsOffline;
            // 仮想キーボード表示設定
            chkKeyboardAutoDisplay.IsChecked = conf.IsKeyboardAutoDisplay;
        }

        /// <summary>
        /// サーバー接続設定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkServerConnection_Checked(object sender, RoutedEventArgs e)
        {
            IBspfContext context = this.Context;
            if (context == null)
            {
                return;
            }

            bool value = chkServerConnection.IsChecked.Value;
            // For example, checking the box sets IsOffline to false, and then the service is asked
            // to update connectability.
            context.Settings.IsOffline = !value;
            Context.Service.UpdateConnectability(true);
        }

        /// <summary>
        /// アプリケーションログ送信
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void btnSendApplicationLog_Click(object sender, RoutedEventArgs e)
        {
            ApplicationLogSendingLogic logic = new ApplicationLogSendingLogic(this.Context);
            Task<bool> task = logic.Execute();
            // The modal message appears after Execute has already started, so the task keeps
            // running while the box is open. The bool result awaited below is not inspected.
            MessageBox.Show(MessageResources.Info_Start_Process);

            await task;
        }

        /// <summary>
        /// 仮想キーボード自動表示設定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkKeyboardAutoDisplay_Checked(object sender, RoutedEventArgs e)
        {
            IBspfContext context = this.Context;
            if (context == null)
            {
                return;
            }

            bool value = chkKeyboardAutoDisplay.IsChecked.Value;
            // This takes effect immediately for any page whose focus handlers read
            // IsKeyboardAutoDisplay from the same settings, such as the login page.
            context.Settings.IsKeyboardAutoDisplay = value;
        }
    }
}
