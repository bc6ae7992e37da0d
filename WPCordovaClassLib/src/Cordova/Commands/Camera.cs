namespace WPCordovaClassLib.Cordova.Commands
{
    using Com.Pelvitia.Cordova.Lib;
    using Com.Pelvitia.Cordova.Lib.Commands;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;

    using Com.Pelvitia.Cordova.Lib.Util;

    using WPCordovaClassLib.Controls;

    /// <summary>Provides an API for Camera.</summary>
    public class Camera : BaseCommand
    {
        /// <summary>
        /// The camera preview thread.
        /// </summary>
        protected static readonly Thread PreviewThread = new Thread(previewWindowConsumer);

        /// <summary>
        /// The camera command queue.
        /// </summary>
        private static readonly Queue<Tuple<Camera, TakePictureArgument>> CommandQueue = new Queue<Tuple<Camera, TakePictureArgument>>();

        /// <summary>Takes a picture.</summary>
        /// <param name="options">The options.</param>
        public void takePicture(string options)
        {
            // A Thread can be started only once; the lock keeps two callers from both calling
            // Start, and IsAlive stays true while the consumer loops.
            lock (PreviewThread)
            {
                if (PreviewThread.IsAlive == false)
                {
                    // WPF windows need an STA thread, and the apartment must be set before Start.
                    PreviewThread.SetApartmentState(ApartmentState.STA);
                    PreviewThread.IsBackground = true;
                    PreviewThread.Start();
                }
            }

            lock (CommandQueue)
            {
                // Options are parsed on the calling thread, so a malformed array throws to the
                // caller before anything is queued.
                CommandQueue.Enqueue(Tuple.Create(this, parseOptions(options)));
                Monitor.PulseAll(CommandQueue);
            }
        }

        /// <summary>
        /// The preview window consumer.
        /// </summary>
        public static void previewWindowConsumer()
        {
            // This loop runs forever on the background preview thread and ends only when the
            // process ends.
            Queue<Tuple<Camera, TakePictureArgument>> q = CommandQueue;

            while (true)
            {
                lock (q)
                {
                    while (q.Count > 0)
                    {
                        // ShowDialog blocks while the queue lock is held, so later takePicture
                        // callers wait on the lock until the dialog closes.
                        showPreviewWindow(q.Dequeue());
                    }

                    // Wait releases the lock; a pulse sent before this point is not lost because
                    // the queue is drained first.
                    Monitor.Wait(q);
                }
            }
        }

        /// <summary>Provides an API for TakePicture.</summary>
        internal class TakePictureArgument
        {
            /// <summary>Gets or sets the quality.</summary>
            /// <value>The quality.</value>
            public int Quality { get; set; }

            /// <summary>Gets or sets the type of the destination.</summary>
            /// <value>The type of the destination.</value>
            public int DestinationType { get; set; }

            /// <summary>Gets or sets the type of the source.</summary>
            /// <value>The type of the source.</value>
            public int SourceType { get; set; }

            /// <summary>Gets or sets the width of the target.</summary>
            /// <value>The width of the target.</value>
            public int TargetWidth { get; set; }

            /// <summary>Gets or sets the height of the target.</summary>
            /// <value>The height of the target.</value>
            public int TargetHeight { get; set; }

            /// <summary>Gets or sets the type of the encoding.</summary>
            /// <value>The type of the encoding.</value>
            public int EncodingType { get; set; }

            /// <summary>Gets or sets the type of the media.</summary>
            /// <value>The type of the media.</value>
            public int MediaType { get; set; }

            /// <summary>Gets or sets a value indicating whether [allow edit].</summary>
            /// <value><c>true</c> if [allow edit]; otherwise, <c>false</c>.</value>
            public bool AllowEdit { get; set; }

            /// <summary>Gets or sets a value indicating whether [correct orientation].</summary>
            /// <value><c>true</c> if [correct orientation]; otherwise, <c>false</c>.</value>
            public bool CorrectOrientation { get; set; }

            /// <summary>Gets or sets a value indicating whether [save to photo album].</summary>
            /// <value><c>true</c> if [save to photo album]; otherwise, <c>false</c>.</value>
            public bool SaveToPhotoAlbum { get; set; }

            /// <summary>Gets or sets the popover options.</summary>
            /// <value>The popover options.</value>
            public int PopoverOptions { get; set; }

            /// <summary>Gets or sets the direction of the camera.</summary>
            /// <value>The direction of the camera.</value>
            public int CameraDirection { get; set; }
        }

        /// <summary>
        /// The show preview window function.
        /// </summary>
        /// <param name="data">The data.</param>
        private static void showPreviewWindow(Tuple<Camera, TakePictureArgument> data)
        {
            Camera command = data.Item1;
            TakePictureArgument args = data.Item2;
            CameraPreviewWindow win = new CameraPreviewWindow();

            // Show win and get the captured image.
            string base64_data = null;

            // This blocks the consumer thread until the window closes, either after a capture or
            // after the user closes it.
            win.ShowDialog();
            var image = win.GetCapturedBitmap();

            // Null means no picture was captured, and the result is still OK, with null data.
            if (image != null)
            {
                var ms = saveBitmap(image, args);
                base64_data = Convert.ToBase64String(ms.ToArray());
            }

            command.DispatchCommandResult(new PluginResult(PluginResult.Status.OK, base64_data));
        }

        /// <summary>Saves the bitmap.</summary>
        /// <param name="bitmap">The bitmap.</param>
        /// <param name="arg">The arg.</param>
        /// <returns>.</returns>
        private static MemoryStream saveBitmap(System.Drawing.Bitmap bitmap, TakePictureArgument arg)
        {
            // recompress
            int encoder_quality = arg.Quality;
            // The image is stretched to the exact target size without keeping aspect ratio, for
            // example a 1280x720 frame becomes 640x480.
            System.Drawing.Bitmap resized = new System.Drawing.Bitmap(bitmap, new System.Drawing.Size(arg.TargetWidth, arg.TargetHeight));
            System.Drawing.Imaging.EncoderParameters encoder_param = new System.Drawing.Imaging.EncoderParameters(1);
            // Quality is passed straight through; unparsable input gives 0, the lowest JPEG
            // quality.
            encoder_param.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)encoder_quality);
            var encoded_data = new MemoryStream();
            System.Drawing.Imaging.ImageCodecInfo jpeg_codec = Array.Find(
                System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders(),
                codec => codec.FormatID == System.Drawing.Imaging.ImageFormat.Jpeg.Guid);
            // If no JPEG encoder is found, the image is saved as JPEG with default quality.
            if (jpeg_codec != null)
            {
                resized.Save(encoded_data, jpeg_codec, encoder_param);
            }
            else
            {
                resized.Save(encoded_data, System.Drawing.Imaging.ImageFormat.Jpeg);
            }

            return encoded_data;
        }

        /// <summary>Parses the options.</summary>
        /// <param name="options">The options.</param>
        /// <returns>The TakePictureArgument.</returns>
        private static TakePictureArgument parseOptions(string options)
        {
            // The array must have at least 12 entries, or the indexing below throws.
            string[] opt_strings = JsonUtil.Deserialize<string[]>(options);
            TakePictureArgument ret = new TakePictureArgument();

            int value;
            ret.Quality = int.TryParse(opt_strings[0], out value) ? value : 0;
            ret.DestinationType = int.TryParse(opt_strings[1], out value) ? value : 0;
            ret.SourceType = int.TryParse(opt_strings[2], out value) ? value : 0;
            // The default size is 640x480, and values that are zero or negative are replaced below
            // as well.
            ret.TargetWidth = int.TryParse(opt_strings[3], out value) ? value : 640;
            ret.TargetHeight = int.TryParse(opt_strings[4], out value) ? value : 480;
            ret.EncodingType = int.TryParse(opt_strings[5], out value) ? value : 0;
            ret.MediaType = int.TryParse(opt_strings[6], out value) ? value : 0;
            // Only the exact lowercase string "true" is true, and a null element throws.
            ret.AllowEdit = opt_strings[7].Equals("true");
            ret.CorrectOrientation = opt_strings[8].Equals("true");
            ret.SaveToPhotoAlbum = opt_strings[9].Equals("true");
            ret.PopoverOptions = int.TryParse(opt_strings[10], out value) ? value : 0;
            ret.CameraDirection = int.TryParse(opt_strings[11], out value) ? value : 0;
            if (ret.TargetWidth <= 0)
            {
                ret.TargetWidth = 640;
            }

            if (ret.TargetHeight <= 0)
            {
                ret.TargetHeight = 480;
            }

            return ret;
        }
    }
}
