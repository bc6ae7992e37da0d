/*
 * Initialize sets up the native memory pool and library and loads the image decoders and CMaps.
 * InitFont hands a font-map path to the library and keeps its buffer in static state until
 * Finalize tears the library and pool down.
 */
using System;
using System.Runtime.InteropServices;

namespace PDFViewerEngineRuntime
{
	public sealed class PdfBase
	{
		public PdfBase()
		{
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct PdfDocHandle
		{
			public int pointer;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct PdfPageHandle
		{
			public int pointer;
		}

		/// <summary>
		/// PdfView sizes the bitmap from width and height and negates start_x and start_y into the
		/// render offset.
		/// </summary>
		public class BitmapFrame
		{
			public int start_x;
			public int start_y;
			public int width;
			public int height;
		}

		/// <summary>
		/// Stays IntPtr.Zero until InitFont succeeds, and Finalize resets it to zero.
		/// </summary>
		private static IntPtr p_path = IntPtr.Zero;

		public static int ROTATE_180_DEGREE = 2;
		public static int ROTATE_270_DEGREE = 3;
		public static int ROTATE_90_DEGREE = 1;
		/// <summary>
		/// Left at its default of zero; PdfView passes it as the rotation.
		/// </summary>
		public static int ROTATE_NONE;

		public static bool Initialize(int memSize)
		{
			// memSize is in megabytes: shifting by 20 multiplies by 1,048,576, so 16 becomes
			// 16,777,216 bytes, and a value of 2048 or more overflows int.
			int ret = PdfLibWrapper.FSMemInitFixedMemory((memSize << 20));
			if (ret != 0)
			{
				throw new Exception();
			}
			PdfLibWrapper.FSInitLibrary();
			PdfLibWrapper.FSLoadJbig2Decoder();
			PdfLibWrapper.FSLoadJpeg2000Decoder();

			PdfLibWrapper.FSFontLoadGBCMap();
			PdfLibWrapper.FSFontLoadGBExtCMap();
			PdfLibWrapper.FSFontLoadCNSCMap();
			PdfLibWrapper.FSFontLoadKoreaCMap();
			PdfLibWrapper.FSFontLoadJapanCMap();
			PdfLibWrapper.FSFontLoadJapanExtCMap();
			return true;
		}

		public static bool InitFont(string path)
		{
			p_path = Convertor.StringToIntPtr(path);
			int ret = PdfLibWrapper.FSSetFileFontmap(p_path);
			if (ret != 0)
			{
				// The buffer is freed and the field reset on failure so that Finalize does not
				// free it a second time.
				Marshal.FreeHGlobal(p_path);
				p_path = IntPtr.Zero;
				throw new Exception();
			}
			return true;
		}

		public static void InitResource()
		{

		}

		public static bool Finalize()
		{
			// The library is destroyed before the memory pool.
			PdfLibWrapper.FSDestroyLibrary();
			PdfLibWrapper.FSMemDestroyMemory();
			Marshal.FreeHGlobal(p_path);
			p_path = IntPtr.Zero;
			return true;
		}
	}
}
