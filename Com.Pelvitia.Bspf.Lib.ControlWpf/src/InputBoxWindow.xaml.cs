/*
 * Modal text-entry dialog: callers preset or read the entered text through InputText, or reach the
 * text box itself through TextBox, and the OK and Cancel buttons set DialogResult to true or false
 * before closing.
 */
using System.Windows;
using System.Windows.Controls;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf
{
    /// <summary>
    /// InputBoxWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class InputBoxWindow : Window
    {
        public string InputText
        {
            get { return this.txtMain.Text; }
            set
            {
                this.txtMain.Text = value;
            }
        }

        public TextBox TextBox
        {
            get { return txtMain; }
        }

        public InputBoxWindow()
        {
            InitializeComponent();
        }
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // When the window was opened with ShowDialog, that call returns the value set here.
            this.DialogResult = true;
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
