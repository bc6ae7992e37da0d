/*
 * Plays a media URI through mcMain, which the constructor links to meMain as its media view, and
 * shows lbSound only when the URI is audio. A double-click toggles the hosting window between full
 * screen (no border, maximized) and the style and state saved on entry, while Escape only leaves
 * full screen. A mouse-up toggles mcMain between Visible and Hidden, and the close button follows
 * that visibility through mcMain_IsVisibleChanged.
 */
using System;
using log4net;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using Com.Pelvitia.Bspf.Lib.Util;
using Com.Pelvitia.Bspf.Lib.Resource.Resources;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf
{
    /// <summary>
    /// Interaction logic for BspfVideoView.xaml
    /// </summary>
    public partial class BspfVideoView : UserControl
    {
        public bool IsAutoStart { get; set; }

        public String PlayUri { get { return mcMain.PlayUri; } set { mcMain.PlayUri = value; } }

        /// <summary>
        /// Saved on entering full screen and restored by SetWindowNormal; the initial values matter
        /// only until the first entry.
        /// </summary>
        private WindowStyle windowStyleBackup = WindowStyle.ThreeDBorderWindow;
        private bool isFullScreen = false;
        private WindowState windowStateBackup;

        public BspfVideoView()
        {
            InitializeComponent();
            this.mcMain.MediaView = this.meMain;

            this.mcMain.Visibility = System.Windows.Visibility.Visible;
            this.IsAutoStart = true;
        }

        public void StartPlay(string mediaUri)
        {

            this.mcMain.StartPlay(mediaUri);

            if (ContentUtil.IsAudio(mediaUri))
            {
                this.lbSound.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.lbSound.Visibility = System.Windows.Visibility.Collapsed;
            }

        }

        private void SetWindowFullScreen()
        {
            // isFullScreen guards both directions, so repeated calls neither overwrite the saved
            // style nor restore it twice.
            if (isFullScreen)
            {
                return;
            }
            var window = Window.GetWindow(this);
            windowStyleBackup = window.WindowStyle;
            windowStateBackup = window.WindowState;
            // A maximized window is first set to Normal so that the following change to Maximized
            // applies again with the border removed.
            if (window.WindowState == WindowState.Maximized)
            {
                window.WindowState = WindowState.Normal;
            }

            window.WindowStyle = WindowStyle.None;
            window.WindowState = WindowState.Maximized;

            // 全画面
            isFullScreen = true;
        }

        private void SetWindowNormal()
        {
            if (!isFullScreen)
            {
                return;
            }

            var window = Window.GetWindow(this);
            window.WindowStyle = windowStyleBackup;
            window.WindowState = windowStateBackup;

            isFullScreen = false;
        }

        private void ToggleWindowFullScreen()
        {
            if (isFullScreen)
            {
                SetWindowNormal();
                return;
            }
            SetWindowFullScreen();
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                SetWindowNormal();
            }
        }

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ToggleWindowFullScreen();
        }

        private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Hidden, not Collapsed, is used, so mcMain keeps its layout space while invisible.
            if (mcMain.Visibility == System.Windows.Visibility.Visible)
            {
                mcMain.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                mcMain.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            var cw = Window.GetWindow(this);
            if (cw == null)
            {
                return;
            }
            cw.Close();
        }

        private void mcMain_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Copies Visibility rather than IsVisible, so the close button shows and hides
            // together with the controls.
            this.btnClose.Visibility = this.mcMain.Visibility;
        }

        private void meMain_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            System.Windows.MessageBox.Show(MessageResources.Failure_State_Unsupported_Media_Type, MessageResources.Title_Error);
        }
    }
}
