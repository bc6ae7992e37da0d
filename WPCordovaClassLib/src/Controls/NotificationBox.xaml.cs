/*
 * Styles the notification box's buttons once the control loads and forwards text-box focus events
 * to a keyboard helper. On load, the button panel is laid out horizontally and each child gets the
 * shared button style from the control's resources. A button whose content is the string "OK" is
 * also drawn white on cornflower blue.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Com.Pelvitia.Bspf.Lib.Util;

namespace WPCordovaClassLib.Controls
{
    public partial class NotificationBox : UserControl
    {
        public NotificationBox()
        {
            InitializeComponent();
        }

        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            ButtonPanel.Orientation = Orientation.Horizontal;
            int count = ButtonPanel.Children.Count;
            for (int i = 0; i < count; ++i)
            {
                // Every child of the panel must be a Button, or this cast throws.
                Button button = (Button)ButtonPanel.Children[i];
                button.Style = (Style)Resources["NotificationBoxButtonStyle"];
                if ((string)button.Content == "OK")
                {
                    button.Background = new SolidColorBrush(Colors.CornflowerBlue);
                    button.Foreground = new SolidColorBrush(Colors.White);
                }
            }
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            VirtualKeyboardUtil.TextBox_GotFocus(sender, e);
        }

        private void txt_LostFocus(object sender, RoutedEventArgs e)
        {
            VirtualKeyboardUtil.TextBox_LostFocus(sender, e);
        }
    }
}
