using System;

namespace Com.Pelvitia.Bspf.App.ControlWpf
{
    using System.Windows.Input;

    public partial class LoadingWindow : System.Windows.Window
    {
        #region Constructor
        public LoadingWindow()
        {
            // Attaches the XAML Loaded handler, which must run before the window loads.
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// Change the cursor to the hour-glass once the window has loaded
        /// </summary>
        /// <param name="sender">Object that triggered the event</param>
        /// <param name="e">Event arguments</param>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Sets only this window's Cursor, so the wait cursor shows while the pointer is over
            // this window; other windows keep their own cursors.
            this.Cursor = System.Windows.Input.Cursors.Wait;
        }
    }
}
