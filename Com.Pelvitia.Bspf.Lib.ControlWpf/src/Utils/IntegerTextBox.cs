/*
 * A TextBox whose Value parses Text as an int and gives 0 for empty, non-numeric or out-of-range
 * text.
 */
using System.Windows.Controls;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf.Utils
{
    /// <summary>
    /// 整数を入力するテキストボックス（数値でない入力は0）
    /// </summary>
    public class IntegerTextBox : TextBox
    {
        public int Value
        {
            get { return int.TryParse(Text, out int v) ? v : 0; }
            set { Text = value.ToString(); }
        }
    }
}
