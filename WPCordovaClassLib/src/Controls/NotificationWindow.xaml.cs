/*
 * Hosts a NotificationBox in a window. Once loaded, it grows the window by the box's title and
 * subtitle heights, and by the input field's height only when that field is visible.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Com.Pelvitia.Bspf.Lib.Util;

namespace WPCordovaClassLib.Controls
{
    public partial class NotificationWindow : Window
    {
        public NotificationBox Box { get { return ntBox; } }

        public NotificationWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // For example, a 200-high window with two 30-high titles and a visible 40-high input
            // ends at 300.
            double height = this.Height;
            height += Box.PageTitle.ActualHeight + Box.SubTitle.ActualHeight;
            if (Box.InputText.Visibility == Visibility.Visible)
            {
                height += Box.InputText.ActualHeight;
            }

            this.Height = height;

            ControlUtil.AdjustScreen(this);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
        }
    }
}
