/*
 * Holds a page number, width, height, zoom and buffer pointer, all zero when constructed.
 */
using System;

namespace DocumentViewer {
	class ImageQueueItem {
		public IntPtr buffer;
		public int page;
		public uint width;
		public uint height;
		public int zoom;
		public ImageQueueItem() {
			buffer = (IntPtr)0;
			page = 0;
			width = 0;
			height = 0;
			zoom = 0;
		}
	}
}
