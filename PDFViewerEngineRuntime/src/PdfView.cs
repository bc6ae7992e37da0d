/*
 * Renders a page region into a native bitmap and returns its pixel bytes. RenderPage allocates a
 * pause handler, creates a bitmap of the frame size and fills it. It then starts rendering clipped
 * to the frame, copies the pixel buffer out, and destroys the bitmap before freeing the unmanaged
 * cells.
 */
using System;
using System.Runtime.InteropServices;

namespace PDFViewerEngineRuntime
{
	/// <summary>
	/// Sequential layout makes StructureToPtr write four ints in the order left, top, right, bottom
	/// for the clip.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct RectAngle
	{
		public int left;
		public int top;
		public int right;
		public int bottom;
	}

	public sealed class PdfView
	{
		public PdfView()
		{
		}

		public static byte[] RenderPage(PdfBase.BitmapFrame frame, PdfBase.PdfPageHandle handle, int size_x, int size_y, int rotate)
		{
			IntPtr p_pause = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
			int ret = PdfLibWrapper.FSPauseHandlerAlloc(p_pause);
			if (ret != 0)
			{
				Marshal.FreeHGlobal(p_pause);
				throw new Exception();
			}
			int pause = Marshal.ReadInt32(p_pause);

			IntPtr p_dibHandle = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
			// The stride is four bytes per pixel, e.g. a width of 800 gives 3200 bytes per row.
			ret = PdfLibWrapper.FSBitmapCreate(frame.width, frame.height, 7, IntPtr.Zero, frame.width * 4, p_dibHandle);
			if (ret != 0)
			{
				Marshal.FreeHGlobal(p_pause);
				Marshal.FreeHGlobal(p_dibHandle);
				throw new Exception();
			}
			int p = Marshal.ReadInt32(p_dibHandle);
			// Same two-step handle read as documents and pages.
			int dibHandle = Marshal.ReadInt32((IntPtr)p);
			ret = PdfLibWrapper.FSBitmapFillColor(dibHandle, 255);
			if (ret != 0)
			{
				Marshal.FreeHGlobal(p_pause);
				Marshal.FreeHGlobal(p_dibHandle);
				throw new Exception();
			}

			RectAngle rect = new RectAngle()
			{
				left = 0,
				top = 0,
				right = frame.width,
				bottom = frame.height
			};
			IntPtr p_rect = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(RectAngle)));
			Marshal.StructureToPtr(rect, p_rect, true);

			// The frame origin is negated: a start of (100, 50) becomes start_x -100 and start_y
			// -50, and the clip runs from 0,0 to the frame size.
			ret = PdfLibWrapper.FPDFRenderPageStart(dibHandle, handle.pointer, -frame.start_x, -frame.start_y, frame.width, frame.height, PdfBase.ROTATE_NONE, 0, p_rect, 0);
			
			if (ret != 0)
			{
				Marshal.FreeHGlobal(p_pause);
				Marshal.FreeHGlobal(p_dibHandle);
				Marshal.FreeHGlobal(p_rect);
				throw new Exception();
			}
			
			IntPtr p_buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
			IntPtr p_size = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));

			ret = PdfLibWrapper.FSBitmapGetBuffer(dibHandle, p_buffer, p_size);
			if (ret != 0)
			{
				Marshal.FreeHGlobal(p_pause);
				Marshal.FreeHGlobal(p_dibHandle);
				Marshal.FreeHGlobal(p_rect);
				Marshal.FreeHGlobal(p_buffer);
				Marshal.FreeHGlobal(p_size);
				throw new Exception();
			}

			// The byte count from FSBitmapGetBuffer sets the array length, and the buffer cell
			// holds a full pointer read with ReadIntPtr, unlike the int handles.
			int size = Marshal.ReadInt32(p_size);
			byte[] bufferArray = new byte[size];

			IntPtr p_bitmap = Marshal.ReadIntPtr(p_buffer);

			// The copy happens before FSBitmapDestroy, so the returned array does not depend on
			// the native bitmap.
			Marshal.Copy(p_bitmap, bufferArray, 0, bufferArray.Length);

			ret = PdfLibWrapper.FSBitmapDestroy(dibHandle);
			if (ret != 0)
			{
				Marshal.FreeHGlobal(p_pause);
				Marshal.FreeHGlobal(p_dibHandle);
				Marshal.FreeHGlobal(p_rect);
				Marshal.FreeHGlobal(p_buffer);
				Marshal.FreeHGlobal(p_size);
				throw new Exception();
			}

			PdfLibWrapper.FSPauseHandlerRelease(pause);
			Marshal.FreeHGlobal(p_pause);
			Marshal.FreeHGlobal(p_dibHandle);
			Marshal.FreeHGlobal(p_rect);
			Marshal.FreeHGlobal(p_buffer);
			Marshal.FreeHGlobal(p_size);
			return bufferArray;
		}

	}
}
