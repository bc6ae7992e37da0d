/*
 * Runs the update steps in a window: download the setup, wait for the given process to exit, then
 * launch the setup file. BeginUpdating drives the steps in order, showing a status message before
 * each one. Any step can throw ProcessException; the caller shows its message and closes the
 * window. The window closes after success or failure.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Com.Pelvitia.Bspf.Updator.App.Exceptions;
using Com.Pelvitia.Bspf.Updator.Properties;

namespace Com.Pelvitia.Bspf.Updator.App
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        public int ApplicationProcessId { get; set; }

        public FileInfo PathOfSetup { get; set; }
        
        public string UrlOfSetup { get; set; }

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// async void, so exceptions never reach the caller; the catch here is the only handler.
        /// Setup starts only after the waited-for process is gone.
        /// </summary>
        public async void BeginUpdating()
        {
            try
            {
                this.txtStatus.Text = Properties.Resources.Msg_Info_Downloading;
                await DownloadSetup();

                this.txtStatus.Text = Properties.Resources.Msg_Info_Waiting_For_Shuttingdown;
                await WaitForShuttingdown();

                this.txtStatus.Text = Properties.Resources.Msg_Info_Execute_Setup;
                await ExecuteSetup();

                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                this.Close();
            }
        }

        private async Task DownloadSetup()
        {
            // Returns at once when no URL is set.
            if (string.IsNullOrEmpty(this.UrlOfSetup))
            {
                return;
            }
        }

        private async Task ExecuteSetup()
        {
            // A null PathOfSetup makes the ?. expression null, and ?? true turns that into true,
            // so the missing-file error is thrown.
            if (!this.PathOfSetup?.Exists ?? true)
            {
                throw new ProcessException(Properties.Resources.Msg_Error_Setup_File_Not_Found);
            }

            await Task.Run(() =>
            {
                Process.Start(this.PathOfSetup.FullName);
            });
        }

        private async Task WaitForShuttingdown()
        {
            var id = this.ApplicationProcessId;
            // An id of zero or less skips the wait entirely.
            if(id > 0)
            {
                await Task.Run(() =>
                {
                    // Polls up to 20 times, 500 ms apart, so the process gets about 10 s to exit
                    // before the shutdown error is thrown.
                    for (int i = 0; i < 20; i++) //10s
                    {
                        try
                        {
                            var process = Process.GetProcessById(id);
                            if (process == null) return;
                            System.Threading.Thread.Sleep(500);
                        }
                        catch
                        {
                            // GetProcessById throws once no process has this id, which is treated
                            // as a finished shutdown.
                            return;
                        }
                    }
                    throw new ProcessException(Properties.Resources.Msg_Error_Failed_To_Shutdown);
                });
            }
        }
    }
}
