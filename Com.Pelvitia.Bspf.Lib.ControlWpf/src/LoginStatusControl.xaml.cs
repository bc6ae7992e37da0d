/*
 * Shows an IBspfContext's login state in the txtStatus label. The handler can be attached to an
 * event raised on any thread, because the update runs synchronously on the control's dispatcher
 * thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Com.Pelvitia.Bspf.Lib;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf
{
    /// <summary>
    /// LoginStatusControl.xaml の相互作用ロジック
    /// </summary>
    public partial class LoginStatusControl : UserControl
    {
        public LoginStatusControl()
        {
            InitializeComponent();
        }

        public void ProcessLoginStatusUpdated(object sender, EventArgs e)
        {
            IBspfContext context = sender as IBspfContext;
            // A sender that is not an IBspfContext is ignored, and the label keeps its previous
            // text and colour.
            if (context == null) return;

            this.Dispatcher.Invoke(new Action(() =>
            {
                // IsLoggedIn is checked first, so IsServerLoggedIn matters only once logged in.
                // Logged out shows black, a server login shows green, and any other login shows
                // red.
                if (!context.LoginInfo.IsLoggedIn)
                {
                    this.txtStatus.Foreground = Brushes.Black;
                    this.txtStatus.Content = "未ログイン";
                }
                else if (context.LoginInfo.IsServerLoggedIn)
                {
                    this.txtStatus.Foreground = Brushes.Green;
                    this.txtStatus.Content = "サーバログイン";
                }
                else
                {
                    this.txtStatus.Foreground = Brushes.Red;
                    this.txtStatus.Content = "端末ログイン";
                }
            }));
        }
    }
}
