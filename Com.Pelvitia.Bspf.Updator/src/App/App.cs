/*
 * Reads a process id and a setup-file path from the command line, passes them to the main window,
 * shows it, then starts the update sequence.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Com.Pelvitia.Bspf.Updator.App
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Fewer than two arguments ends the process with exit code 1; extra arguments are
            // ignored.
            if (e.Args.Length < 2)
            {
                MessageBox.Show("Unexpected running, so this process is shutting down.");
                this.Shutdown(1);
                return;
            }

            try
            {
                var main = new MainWindow();
                // A non-numeric id makes int.Parse throw, which the catch turns into exit code -1.
                main.ApplicationProcessId = int.Parse(e.Args[0]);
                main.PathOfSetup = new System.IO.FileInfo(e.Args[1]);
                this.MainWindow = main;

                main.Show();
                main.BeginUpdating();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unexpected processing. (" + ex.Message + ")");
                this.Shutdown(-1);
            }
        }
    }
}
