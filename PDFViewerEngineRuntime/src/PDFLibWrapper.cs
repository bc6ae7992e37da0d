/*
 * Declares the cdecl entry points of PDFLib.dll that the other classes call. Native objects travel
 * as int handles: file readers, documents, pages, bitmaps and pause handlers. Results come back
 * through IntPtr arguments that point to cells the caller allocates, and callers treat an int
 * return as success only when it is zero. The callers set the call order: PdfBase sets up memory
 * and the library first, then come reader, document, page and bitmap, and release runs in reverse.
 */
using System;
using System.Runtime.InteropServices;

namespace PDFViewerEngineRuntime
{
	internal class PdfLibWrapper
	{
		/// <summary>
		/// The int cell at document receives an address, and PdfDocument takes the handle as the
		/// int stored at that address; password is IntPtr.Zero when PdfDocument is given an empty
		/// password.
		/// </summary>
		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int FPDFDocLoad(int fileRead, IntPtr password, IntPtr document);

		/// <summary>
		/// PdfDocument releases the document's file reader only after this returns zero.
		/// </summary>
		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int FPDFDocClose(int document);

		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int FPDFDocGetPageCount(int document, IntPtr page_count);

		/// <summary>
		/// The page handle comes back through the same two-step read as the document handle.
		/// </summary>
		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int FPDFPageLoad(int document, int index, IntPtr page);

		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int FPDFPageClose(int page);

		/// <summary>
		/// By default a bool parameter marshals as a four-byte Win32 BOOL.
		/// </summary>
		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int FPDFPageStartParse(int page, bool is_text_only, int pause);

		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int FPDFPageContinueParse(int page, int pause);

		/// <summary>
		/// width and height each point to a four-byte cell, and PdfPage reads that cell as a float.
		/// </summary>
		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int FPDFPageGetSize(int page, IntPtr width, IntPtr height);


		/// <summary>
		/// PdfView passes negated frame origins as start_x and start_y, the frame size as size_x
		/// and size_y, a RectAngle as clip, and zero for flags and pause.
		/// </summary>
		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int FPDFRenderPageStart(int dib, int page, int start_x, int start_y, int size_x, int size_y, int rotate, int flags, IntPtr clip, int pause);

		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int FPDFRenderPageContinue(int page, int pause);

		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int FPDFRenderPageCancel(int page);

		/// <summary>
		/// PdfDocument passes an unmanaged copy of the file bytes and a name, then opens a reader
		/// with FSFileReadAlloc under that same name.
		/// </summary>
		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int FPDFSetByteArray(IntPtr in_documentData, int len, IntPtr filename);



		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void FSInitLibrary();

		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void FSDestroyLibrary();

		/// <summary>
		/// PdfBase.Initialize passes megabytes shifted left by 20 as size and throws on any
		/// non-zero result.
		/// </summary>
		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int FSMemInitFixedMemory(int size);

		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void FSMemDestroyMemory();


		/// <summary>
		/// PdfView passes format 7, a null buffer and a stride of width * 4; the handle comes back
		/// through the same two-step read as documents.
		/// </summary>
		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int FSBitmapCreate(int width, int height, int format, IntPtr buffer, int stride, IntPtr dib);

		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int FSBitmapDestroy(int dib);

		/// <summary>
		/// buffer receives a pointer to the pixels and size receives their byte count; PdfView
		/// copies that many bytes out before it calls FSBitmapDestroy.
		/// </summary>
		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int FSBitmapGetBuffer(int dib, IntPtr buffer, IntPtr size);

		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int FSBitmapFillColor(int dib, int argb);

		/// <summary>
		/// PdfBase.Initialize calls each of the six CMap loaders once, after FSInitLibrary and the
		/// two decoder loaders.
		/// </summary>
		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void FSFontLoadGBCMap();

		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void FSFontLoadGBExtCMap();

		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void FSFontLoadCNSCMap();

		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void FSFontLoadKoreaCMap();

		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void FSFontLoadJapanCMap();

		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void FSFontLoadJapanExtCMap();

		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void FSLoadJbig2Decoder();

		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void FSLoadJpeg2000Decoder();

		/// <summary>
		/// filePath comes from Convertor; the reader handle is written straight into fileRead and
		/// read once, unlike the two-step document handle.
		/// </summary>
		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int FSFileReadAlloc(IntPtr filePath, IntPtr fileRead);

		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void FSFileReadRelease(int fileRead);

		/// <summary>
		/// The handler is written straight into pause and read once.
		/// </summary>
		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int FSPauseHandlerAlloc(IntPtr pause);

		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void FSPauseHandlerRelease(int pause);

		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void FSPauseHandlerPause(int pause, bool is_pause);

		/// <summary>
		/// PdfBase keeps the filepath buffer in a static field until Finalize frees it.
		/// </summary>
		[DllImport("PDFLib.dll", CallingConvention = CallingConvention.Cdecl)]
		public static extern int FSSetFileFontmap(IntPtr filepath);
	}
}
