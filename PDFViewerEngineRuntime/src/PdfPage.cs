/*
 * Loads, parses and closes pages of an open document and reads page sizes. Each call allocates
 * int-sized unmanaged cells for the native outputs, throws on a non-zero result, and frees the
 * cells before it returns.
 */
using System;
using System.Runtime.InteropServices;

namespace PDFViewerEngineRuntime
{
	public sealed class PdfPage
	{
		public PdfPage()
		{
		}

		public static PdfBase.PdfPageHandle LoadPage(PdfBase.PdfDocHandle handle, int index)
		{
			IntPtr p_handle = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
			// The page handle comes back through the same two-step read as document handles: the
			// cell holds an address, and the handle is the int stored there.
			int resultCode = PdfLibWrapper.FPDFPageLoad(handle.pointer, index, p_handle);
			if (resultCode != 0)
			{
				Marshal.FreeHGlobal(p_handle);
				throw new Exception();
			}
			int p = Marshal.ReadInt32(p_handle);
			int pointer = Marshal.ReadInt32((IntPtr)p);
			PdfBase.PdfPageHandle pageHandle = new PdfBase.PdfPageHandle();
			pageHandle.pointer = pointer;

			Marshal.FreeHGlobal(p_handle);

			return pageHandle;
		}

		public static bool ParsePage(PdfBase.PdfPageHandle handle, bool textOnly)
		{
			IntPtr p_pause = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
			int ret = PdfLibWrapper.FSPauseHandlerAlloc(p_pause);
			if (ret != 0)
			{
				Marshal.FreeHGlobal(p_pause);
				throw new Exception();
			}
			int pause = Marshal.ReadInt32(p_pause);
			
			// Only the start call is made, and a non-zero result throws.
			ret = PdfLibWrapper.FPDFPageStartParse(handle.pointer, textOnly, 0);
			if (ret != 0)
			{
				Marshal.FreeHGlobal(p_pause);
				throw new Exception();
			}

			PdfLibWrapper.FSPauseHandlerRelease(pause);
			Marshal.FreeHGlobal(p_pause);
			return true;
		}

		public static bool ClosePage(PdfBase.PdfPageHandle handle)
		{
			int resultCode = PdfLibWrapper.FPDFPageClose(handle.pointer);
			if (resultCode != 0)
			{
				throw new Exception();
			}
			return true;
		}

		/// <summary>
		/// Calls FPDFPageGetSize for both outputs but returns only the height.
		/// </summary>
		public static float GetPageHeight(PdfBase.PdfPageHandle handle)
		{
			IntPtr p_width = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
			IntPtr p_height = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
			int resultCode = PdfLibWrapper.FPDFPageGetSize(handle.pointer, p_width, p_height);
			if (resultCode != 0)
			{
				Marshal.FreeHGlobal(p_width);
				Marshal.FreeHGlobal(p_height);
				throw new Exception();
			}

			float[] width = new float[1];
			// Marshal.Copy into float[1] reinterprets the four bytes the native side wrote as a
			// float; it does not convert an int value.
			Marshal.Copy(p_height, width, 0, 1);
			float res = width[0];

			Marshal.FreeHGlobal(p_width);
			Marshal.FreeHGlobal(p_height);

			return res;
		}

		/// <summary>
		/// Mirrors GetPageHeight but copies the width cell.
		/// </summary>
		public static float GetPageWidth(PdfBase.PdfPageHandle handle)
		{
			IntPtr p_width = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
			IntPtr p_height = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int)));
			int resultCode = PdfLibWrapper.FPDFPageGetSize(handle.pointer, p_width, p_height);
			if (resultCode != 0)
			{
				Marshal.FreeHGlobal(p_width);
				Marshal.FreeHGlobal(p_height);
				throw new Exception();
			}

			float[] width = new float[1];
			Marshal.Copy(p_width, width, 0, 1);
			float res = width[0];

			Marshal.FreeHGlobal(p_width);
			Marshal.FreeHGlobal(p_height);

			return res;
		}
	}
}
