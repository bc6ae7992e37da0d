using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace WPCordovaClassLib.Controls
{
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Drawing.Imaging;

    using WPFMediaKit.DirectShow.Controls;
    using WPFMediaKit.DirectShow.MediaPlayers;

    /// <summary>
    /// Interaction logic for CameraPreviewWindow.xaml.
    /// </summary>
    public partial class CameraPreviewWindow : Window
    {
        /// <summary>The logger.</summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(CameraPreviewWindow));

        /// <summary>The capture queue.</summary>
        private Queue<Bitmap> CaptureQueue;

        /// <summary>The captured bitmap.</summary>
        private Bitmap CapturedBitmap;

        /// <summary>The should capture flag.</summary>
        private bool ShouldCapture; 
        
        /// <summary>The close on media ended flag.</summary>
        private bool CloseOnMediaEnded;

        /// <summary>The new video sample event.</summary>
        private event EventHandler<VideoSampleArgs> videoCapElement_NewVideoSample;

        /// <summary>The media ended event.</summary>
        private event RoutedEventHandler videoCapElement_MediaEnded;

        /// <summary>Initializes a new instance of the <see cref="CameraPreviewWindow"/> class.</summary>
        public CameraPreviewWindow()
        {
            // Frames arrive here from the sample-grabbing callback and are consumed on the
            // dispatcher, so every access is made under lock(this).
            this.CaptureQueue = new Queue<Bitmap>();
            this.CapturedBitmap = null;
            // The handlers are kept in fields so that the same delegate instances are attached on
            // load.
            this.videoCapElement_NewVideoSample = this.VideoSampleHandler;
            this.videoCapElement_MediaEnded = this.MediaEndedHandler;
            this.ShouldCapture = false;
            this.CloseOnMediaEnded = false;
            this.InitializeComponent();
        }

        /// <summary>
        /// The occurred event on window load.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var devs = MultimediaUtil.VideoInputDevices;

            // With no capture device the window closes at once, so CapturedBitmap stays null and
            // the caller receives an OK result with no data.
            if (devs.Length == 0)
            {
                Logger.Info("No camera device is detected.");
                MessageBox.Show("No camera device is detected.");
                this.Close();
                return;
            }

            // The selection is set before the handlers are attached; if the combo box raises
            // SelectionChanged here, the element is closed and reopened on device 0.
            this.videoCaptDevices.SelectedIndex = 0;
            this.videoCapElement.BeginInit();
            this.videoCapElement.VideoCaptureDevice = MultimediaUtil.VideoInputDevices[0];
            this.videoCapElement.EndInit();
            this.videoCapElement.Play();
            // Sampling is enabled with capture disarmed, so frames are dropped until the button is
            // pressed.
            this.ShouldCapture = false;
            this.videoCapElement.EnableSampleGrabbing = true;
            this.videoCapElement.NewVideoSample += this.videoCapElement_NewVideoSample;
            // MediaClosed, not a media-ended event, drives the deferred close in
            // MediaEndedHandler.
            this.videoCapElement.MediaClosed += this.videoCapElement_MediaEnded;
        }

        /// <summary>
        /// The occurred event on window closing.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The first close is cancelled while the camera is still playing; the window closes
            // later from MediaEndedHandler once the device has been released.
            if (this.videoCapElement.IsPlaying)
            {
                this.CloseOnMediaEnded = true;
                this.videoCapElement.Close();
                e.Cancel = true;
            }
        }

        /// <summary>
        /// The occurred event on selection changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void videoCapDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index matches VideoInputDevices because the combo box lists VideoInputNames in
            // the same order.
            var idx = (sender as ComboBox).SelectedIndex;
            this.videoCapElement.Close();
            this.videoCapElement.BeginInit();
            this.videoCapElement.VideoCaptureDevice = MultimediaUtil.VideoInputDevices[idx];
            this.videoCapElement.EndInit();
            this.videoCapElement.Play();
            // A capture that was armed on the old device is dropped when the device changes.
            this.ShouldCapture = false;
        }

        /// <summary>The capture button event.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.ShouldCapture = true;
            Logger.Info("Capture button is clicked.");
        }

        /// <summary>Image captured handler.</summary>
        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate", Justification = "Irrelevant.")]
        public delegate void Window_ImageUpdated();

        /// <summary>Image captured handler.</summary>
        public void CaptureImageHandler()
        {
            try
            {
                // The queue is shared with VideoSampleHandler, which enqueues under the same lock.
                lock (this)
                {
                    Logger.Info("Start CaptureImageHandler.");

                    // Set picture captured
                    var capture = this.CaptureQueue.Peek();
                    var unit = GraphicsUnit.Pixel;
                    // The frame is copied because the grabbed frame is not held after this point;
                    // only the copy is kept.
                    this.CapturedBitmap = capture.Clone(capture.GetBounds(ref unit), PixelFormat.Format32bppRgb);
                    // Rotate180FlipX amounts to a vertical flip, which turns the bottom-up frame
                    // upright.
                    this.CapturedBitmap.RotateFlip(RotateFlipType.Rotate180FlipX);

                    Logger.Info("Bitmap generateing is done.");
                    // Later frames queued before this ran are thrown away, and only the first one
                    // is kept.
                    this.CaptureQueue.Clear();
                }

                // The flag is set before Close so the MediaClosed callback knows it should close
                // the window.
                this.CloseOnMediaEnded = true;
                this.videoCapElement.Close();
                Logger.Info("Finish CaptureImageHandler.");
            }
            catch (Exception e)
            {
                // If the queue is empty, Peek throws here and the window stays open.
                Logger.Error("Unexpected error has occurred.", e);
            }
        }

        /// <summary>
        /// The media ended handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        public void MediaEndedHandler(object sender, RoutedEventArgs e)
        {
            if (this.CloseOnMediaEnded)
            {
                this.Close();
            }
        }

        /// <summary>
        /// The video sample handler.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "It is irrelevant.")]
        public void VideoSampleHandler(object sender, EventArgs e)
        {
            // Frames come in continuously, so all but the first after a button press are ignored.
            if (!this.ShouldCapture)
            {
                return;
            }

            var args = e as VideoSampleArgs;

            lock (this)
            {
                this.CaptureQueue.Enqueue(args.VideoFrame as Bitmap);
                // Capture is disarmed inside the lock so that a single press enqueues at most one
                // frame.
                this.ShouldCapture = false;
            }

            // Bitmap work and closing must run on the UI thread, so they are posted to the
            // dispatcher.
            this.Dispatcher.BeginInvoke(new Window_ImageUpdated(this.CaptureImageHandler), new object[0]);
        }

        /// <summary>
        /// Gets the captured image.
        /// </summary>
        /// <returns>The captured image.</returns>
        public Bitmap GetCapturedBitmap()
        {
            return this.CapturedBitmap;
        }
    }
}
