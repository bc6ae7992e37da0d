// Stand-in for WPFMediaKit, the DirectShow video capture library that WPCordovaClassLib's camera preview
// uses and that no package registry serves. A device library is not rebuilt: this one finds no capture
// device, so the preview window reports "no camera" and closes, and no frame is ever sampled.
using System;
using System.Windows;
using System.Windows.Controls;

namespace WPFMediaKit.DirectShow.MediaPlayers
{
	/// <summary>A frame grabbed from the capture device.</summary>
	public class VideoSampleArgs : EventArgs
	{
		public System.Drawing.Bitmap VideoFrame { get; set; }
	}
}

namespace WPFMediaKit.DirectShow.Controls
{
	using WPFMediaKit.DirectShow.MediaPlayers;

	/// <summary>A video input device.</summary>
	public class DsDevice
	{
		public string Name { get; set; }
	}

	/// <summary>The video input devices of this machine (none here).</summary>
	public static class MultimediaUtil
	{
		public static DsDevice[] VideoInputDevices { get { return new DsDevice[0]; } }

		public static string[] VideoInputNames { get { return new string[0]; } }
	}

	/// <summary>Shows the video of a capture device and hands out its frames.</summary>
	public class VideoCaptureElement : Image
	{
		public DsDevice VideoCaptureDevice { get; set; }

		public bool EnableSampleGrabbing { get; set; }

		public bool IsPlaying { get; private set; }

		public event EventHandler<VideoSampleArgs> NewVideoSample;

		public event RoutedEventHandler MediaClosed;

		public void Play()
		{
			IsPlaying = VideoCaptureDevice != null;
		}

		public void Close()
		{
			IsPlaying = false;
			MediaClosed?.Invoke(this, new RoutedEventArgs());
		}
	}
}
