/*
 * Keeps at most one document viewer window alive through static state and loads document bytes
 * from a web address or a local file. ReplaceNewSingleInstance closes any open window, waits, and
 * creates a new one whose Closed handler records the close time and clears the static reference.
 * ActiveSameDocument uses that same reference to bring an open window forward when it already
 * holds the requested document. LoadData returns an empty array instead of throwing when loading
 * fails.
 */
using log4net;
using System;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf
{
    public class BspfDocumentViewerExWindow : BspfDocumentViewerWindow
    {
        /// <summary>
        /// A new window created within this many seconds of the last close gets an extra 2-second
        /// delay.
        /// </summary>
        private const int INTERVAL_NEXT_INSTANCE_SECONDS = 2;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(BspfDocumentViewerExWindow));

        /// <summary>
        /// Holds the current window and is cleared by that window's Closed handler, so it is null
        /// once the window closes.
        /// </summary>
        private static BspfDocumentViewerExWindow InstanceStatic = null;
        private static DateTime LastInstanceClosed = DateTime.MinValue;
        /// <summary>
        /// Set while a replacement is running, so an overlapping call polls until it clears.
        /// </summary>
        private static bool _processing = false;

        public static async Task<BspfDocumentViewerExWindow> ReplaceNewSingleInstance()
        {
            int wait = 0;
            // Polls every 100 ms and throws after more than 100 polls, about 10 seconds.
            while (_processing == true)
            {
                await Task.Delay(100);
                wait++;

                if (wait > 100) throw new InvalidOperationException("Other process is not finished in 10 seconds.");
            }

            _processing = true;
            try
            {
                // Closing the old window runs its Closed handler, so the static reference is null
                // and the close time is current before the new window is assigned.
                if (InstanceStatic != null)
                {
                    await Task.Delay(500);
                    InstanceStatic.Close();

                    await Task.Delay(2000);
                }
                else if (DateTime.Now - LastInstanceClosed < new TimeSpan(0, 0, INTERVAL_NEXT_INSTANCE_SECONDS))
                {
                    // Windows8以上ではウィンドウがデスクトップにスナップ（表示領域に整列）されてしまうので、その時間対策の間隔を設ける。
                    await Task.Delay(2000);
                }
                else
                {
                    await Task.Delay(100);
                }

                InstanceStatic = new BspfDocumentViewerExWindow();
                InstanceStatic.Closed += (s, e) =>
                {
                    LastInstanceClosed = DateTime.Now;
                    InstanceStatic = null;
                };

                // The window is returned unshown; the caller must show it.
                return InstanceStatic;
            }
            finally
            {
                // Cleared in finally so a failed call does not make later calls wait out the
                // 10-second timeout.
                _processing = false;
            }
        }

        public static bool ActiveSameDocument(string uuid)
        {
            // Copied to a local so a close between the null check and the use cannot clear it
            // mid-call.
            var inst = InstanceStatic;
            if (inst == null) return false;
            var active = inst.ContentUuid == uuid;
            if (active) inst.Activate();
            return active;
        }

        public string ContentUuid { get; set; }

        /// <summary>
        /// A non-success status, a missing file or any other exception yields a zero-length array,
        /// which callers cannot tell apart from an empty file.
        /// </summary>
        protected async Task<byte[]> LoadData(string path)
        {
            try
            {
                if (path.StartsWith("http://") || path.StartsWith("https://"))
                {
                    // This sets a process-wide setting that affects every later connection, not
                    // just this request.
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

                    using (var client = new HttpClient())
                    {
                        var request = new HttpRequestMessage(HttpMethod.Get, path);
                        using (var response = await client.SendAsync(request))
                        {
                            response.EnsureSuccessStatusCode();
                            Logger.Info($"Data loading started. ({path})");
                            var result = await response.Content.ReadAsByteArrayAsync();
                            Logger.Info($"Data loading completed. ({path})");

                            return result;
                        }
                    }
                }
                else
                {
                    if (path.StartsWith("file://"))
                    {
                        var uri = new Uri(path);
                        path = uri.LocalPath;
                    }

                    var info = new FileInfo(path);
                    var buffer = new byte[info.Length];

                    using (var stream = new BufferedStream(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read)))
                    {
                        await stream.ReadAsync(buffer, 0, buffer.Length);
                    }

                    return buffer;
                }
            }
            catch (Exception e)
            {
                Logger.Warn($"Could not load the data from '{path}'. So empty data is returned.", e);
                return new byte[0];
            }
        }
    }
}
