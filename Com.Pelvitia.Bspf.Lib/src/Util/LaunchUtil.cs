/*
 * Opens a file with the program associated with it through the shell. UseShellExecute must be true
 * for a document path to start a program, and Process.Start can return null when no new process is
 * started.
 */
using System.Diagnostics;
using System.IO;

namespace Com.Pelvitia.Bspf.Lib.Util
{
    /// <summary>
    /// 外部アプリケーションの起動
    /// </summary>
    public static class LaunchUtil
    {
        /// <summary>
        /// ファイルを関連付けられたアプリケーションで開く。
        /// </summary>
        public static Process Execute(FileInfo file)
        {
            return Process.Start(new ProcessStartInfo(file.FullName) { UseShellExecute = true });
        }
    }
}
