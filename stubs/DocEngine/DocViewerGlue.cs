// Stand-in for the native document engine behind DocViewerEngineRuntime (the glue object, its
// Access_* view state and the native runtime helpers of the mixed-mode module). The engine itself, a
// renderer, is not rebuilt: this keeps the state that DocVEngine sets and reads, opens no document
// and renders nothing.
using System;
using System.Runtime.InteropServices;

/// <summary>View state of the engine (Access_* functions).</summary>
public struct Access_Glue_
{
	public int viewUpdates;
}

/// <summary>The glue object (976 bytes, allocated by NativeRuntime.@new).</summary>
public unsafe struct DocViewerGlue
{
	public Access_Glue_ mAccess;
	public int mNotifyFileCorrupt;
	public int mNotifyOutOfMemory;
	public int mNotifyErrorCritical;
	private int mScreenWidth;
	private int mScreenHeight;
	private int mZoom;
	private int mScroll;

	public static void Init(DocViewerGlue* glue, int heapSize, int extHeapSize) { *glue = new DocViewerGlue(); }
	public static void Uninit(DocViewerGlue* glue) { }
	public static void clearImageData(DocViewerGlue* glue) { }
	public static bool onTimer(DocViewerGlue* glue) { return false; }
	public static bool onTouchMove(DocViewerGlue* glue, int dx, int dy) { return false; }
	public static bool onTouchDown(DocViewerGlue* glue) { return false; }
	public static bool onTouchUp(DocViewerGlue* glue, int dx, int dy) { return false; }
	public static bool keyMoveLeft(DocViewerGlue* glue) { return false; }
	public static bool keyMoveRight(DocViewerGlue* glue) { return false; }
	public static void setScrollValue(DocViewerGlue* glue, int value) { glue->mScroll = value; }

	public bool initScreenSize(int width, int height) { return setScreenSize(width, height); }
	public bool setScreenSize(int width, int height) { mScreenWidth = width; mScreenHeight = height; return width > 0 && height > 0; }
	public bool setZoomParcent(int zoom) { mZoom = zoom; return true; }
	public int getZoomParcent() { return mZoom; }
	public bool initFont(sbyte* path) { return true; }
	public bool setFilePath(sbyte* path) { return true; }
	public bool setPrintFilePath(sbyte* path) { return true; }
	public bool setPassword(sbyte* password) { return true; }
	/// <summary>No engine: no document opens.</summary>
	public bool openDocument() { return false; }
	public bool checkTimer() { return false; }
	public bool nextPage() { return false; }
	public bool prevPage() { return false; }
	public bool movePage(int page) { return false; }
	public int getTotalPage() { return 0; }
	public int getCurrentPageNum() { return 0; }
	public int getOriPageWidth() { return 0; }
	public int getOriPageHeigth() { return 0; }
	public bool setFitPage() { return false; }
	public bool setFitHeight() { return false; }
	public bool setFitWidth() { return false; }
	public bool keyMoveDown() { return false; }
	public bool keyMoveUp() { return false; }
	public bool getPageBufferOfPage(int page, uint width, uint height, int zoom) { return false; }
	public int RenderDIBToBuffer(int buffer, int width, int height) { return 0; }
	public bool writeToStorageWithName(sbyte* name, int buffer, int length) { return false; }
	public void deleteFromStorageWithName(sbyte* name) { }
	public void setNotifyInitCompleteMethod(int method) { }
	public void setNotifyDocumentLoaded(int method) { }
	public void setNotifyFileNotSupported(int method) { }
	public void setNotifyFilePasswordProtected(int method) { }
	public void setNotifyFilePasswordNotSupport(int method) { }
	public void setNotifyStartOfDrawPage(int method) { }
	public void setNotifyEndOfPageDraw(int method) { }
	public void setNotifyLastPageOfDoc(int method) { }
	public void setNotifyFirstPageOfDoc(int method) { }
	public void setNotifyPageBufferSuccess(int method) { }
	public void setNotifyPageBufferError(int method) { }
	public void setUpdateScreenBuffer(int method) { }
	public void setUpdateProgress(int method) { }
}

/// <summary>Native runtime helpers of the mixed-mode module.</summary>
public static unsafe class NativeRuntime
{
	public static void* @new(uint size)
	{
		var p = (byte*)Marshal.AllocHGlobal((int)size);
		for (uint i = 0; i < size; i++) p[i] = 0;
		return p;
	}

	public static void delete(void* p) { Marshal.FreeHGlobal((IntPtr)p); }

	public static sbyte* string2char(string s) { return (sbyte*)Marshal.StringToHGlobalAnsi(s); }

	public static void Access_UpdateView(Access_Glue_* access) { access->viewUpdates++; }
}
