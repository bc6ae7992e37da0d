/*
 * Provides two helpers. One moves a WPF window into the desktop work area. The other writes the
 * embedded browser's emulation mode for the running exe under the current user's registry.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace Com.Pelvitia.Bspf.Lib.Util
{
    /// <summary>
    /// 画面部品のユーティリティ
    /// </summary>
    public static class ControlUtil
    {
        private const string KEY_BROWSER_EMULATION = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";

        /// <summary>
        /// IE11（エッジモード）のエミュレーション値
        /// </summary>
        private const int IE11_EDGE = 11001;

        /// <summary>
        /// ウィンドウを作業領域に収める（大きすぎれば縮め、はみ出していれば戻す）。
        /// </summary>
        public static void AdjustScreen(Window w)
        {
            var area = SystemParameters.WorkArea;
            // A NaN size or position means the value was never set, so it is adjusted the same way
            // as one that is too large or out of bounds.
            if (double.IsNaN(w.Width) || w.Width > area.Width) w.Width = area.Width;
            if (double.IsNaN(w.Height) || w.Height > area.Height) w.Height = area.Height;
            // The window is centred once its width fits. A work area at left 0 that is 1920 wide
            // and a window 1200 wide give Left 360.
            if (double.IsNaN(w.Left) || w.Left < area.Left || w.Left + w.Width > area.Right) w.Left = area.Left + (area.Width - w.Width) / 2;
            if (double.IsNaN(w.Top) || w.Top < area.Top || w.Top + w.Height > area.Bottom) w.Top = area.Top + (area.Height - w.Height) / 2;
        }

        /// <summary>
        /// 埋め込みブラウザのエミュレーションモードを、このexeについてレジストリに書き込む。0はIE11エッジモード。
        /// </summary>
        public static void WriteRegistryIELegacyMode(int mode)
        {
            var exe = Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
            using (var key = Registry.CurrentUser.CreateSubKey(KEY_BROWSER_EMULATION))
            {
                // Any mode of zero or below falls back to IE11_EDGE. The value is named after the
                // exe file name alone, without its folder.
                key.SetValue(exe, mode > 0 ? mode : IE11_EDGE, RegistryValueKind.DWord);
            }
        }
    }
}
