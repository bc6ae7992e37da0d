/*
 * Shows and hides the Windows touch keyboard. The keyboard counts as visible when its top-level
 * window, found by class name, exists and is visible. Showing launches TabTip.exe from the common
 * program files folder, but only when the keyboard is not visible and the exe exists. Hiding posts
 * a system close command to the keyboard window. The two static focus handlers can be attached to
 * text boxes to show the keyboard on focus and hide it when focus leaves.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;

namespace Com.Pelvitia.Bspf.Lib.Util
{
    /// <summary>
    /// Windowsのタッチキーボード（TabTip）の表示・非表示
    /// </summary>
    public static class VirtualKeyboardUtil
    {
        private const string KEYBOARD_WINDOW_CLASS = "IPTip_Main_Window";
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_CLOSE = 0xF060;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        private static string PathOfKeyboard
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), @"microsoft shared\ink\TabTip.exe"); }
        }

        private static bool IsVisible
        {
            get
            {
                var w = FindWindow(KEYBOARD_WINDOW_CLASS, null);
                // A window that exists but is hidden counts as not visible, so ShowVirtualKeyboard
                // starts the exe again in that case.
                return w != IntPtr.Zero && IsWindowVisible(w);
            }
        }

        public static void ShowVirtualKeyboard()
        {
            if (!IsVisible && File.Exists(PathOfKeyboard))
            {
                Process.Start(new ProcessStartInfo(PathOfKeyboard) { UseShellExecute = true });
            }
        }

        public static void HideVirtualKeyboard()
        {
            var w = FindWindow(KEYBOARD_WINDOW_CLASS, null);
            if (w != IntPtr.Zero)
            {
                // Hide checks only that the window exists, not that it is visible. PostMessage
                // returns at once without waiting for the keyboard to close.
                PostMessage(w, WM_SYSCOMMAND, (IntPtr)SC_CLOSE, IntPtr.Zero);
            }
        }

        public static void ToggleVirtualKeyboard()
        {
            // The toggle uses the same visibility test as Show, so a hidden but existing keyboard
            // is shown rather than closed.
            if (IsVisible) HideVirtualKeyboard();
            else ShowVirtualKeyboard();
        }

        public static void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            ShowVirtualKeyboard();
        }

        public static void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            HideVirtualKeyboard();
        }
    }
}
