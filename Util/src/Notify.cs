/*
 * Shows text in a modal Windows Forms message box and blocks the caller until it is dismissed.
 */
using System.Windows.Forms;
namespace Util
{
    public class Notify
    {
        public static void ShowDialog(string message)
        {
            MessageBox.Show(message);
        }
    }
}
