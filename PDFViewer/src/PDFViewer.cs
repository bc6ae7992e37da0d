/*
 * Wraps a PDF engine in a single-page viewer that renders the current page to a byte stream and
 * pushes it to the host through a callback. The host stores the file with SetDocumentFile, may set
 * a password, and then calls OpenDocument, which loads page 0 and fits it to the window. Most
 * later actions (page moves, zoom, fit modes, key and touch scrolling) edit shared state and then
 * call RenderPage. That state is the window rect, the zoomed page size in mPdfRenderWindowRect and
 * the viewport origin in mPdfRenderFrame. RenderPage scales by the density rate, renders, and
 * hands the bytes to the registered callback. Cleanup closes the page, then the document, then the
 * engine.
 */
using System;

using PDFViewerEngineRuntime;
using static PDFViewerEngineRuntime.PdfBase;
using Util;

namespace PDFViewer
{
    /// <summary>
    /// Value type, so passing mPdfRenderWindowRect to a method hands over a copy. Code that must
    /// change the stored size writes to the field directly, as ChangeZoomParcent and FitHeight do.
    /// </summary>
    struct Rect
    {
        public Rect(double x, double y, double width, double height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
        public bool IsEmpty
        {
            // Empty when either side is zero, because the product is then zero; a negative side
            // with a non-zero other side is not empty, e.g. -5 by 2 gives -10.
            get { return this.width * this.height == 0; }
        }

        public double x;
        public double y;
        public double width;
        public double height;
    }
    struct Size
    {
        public Size(double width, double height)
        {
            this.width = width;
            this.height = height;
        }

        public bool IsEmpty 
        {
            get { return this.width * this.height == 0; }
        }

        public double width;
        public double height;
    }

    public class PdfViewer
    {
        public delegate void UpdateScreenFromStream(byte[] stream);

        public delegate void NotifyFilePasswordProtectedDelegate();

        /// <summary>
        /// Zoom percents are relative to the page size fitted inside the window by GetPdfBaseRect,
        /// so 100 means that fitted size, not the page's own units.
        /// </summary>
        private const int DEFAULT_ZOOM_PARCENT = 100;
        /// <summary>
        /// Step in unscaled units by which each key move shifts the viewport origin.
        /// </summary>
        private const int DEFAULT_SCROLL_VALUE = 20;
        private const int DEFAULT_MAX_ZOOM_PARCENT = 300;
        private const int DEFAULT_MIN_ZOOM_PARCENT = 20;

        private UpdateScreenFromStream updateScreenFromStreamToApp;
        private NotifyFilePasswordProtectedDelegate notifyFilePasswordProtectedToApp;
        /// <summary>
        /// Screen area the page is fitted into; GetPdfBaseRect takes its sizes from this field.
        /// </summary>
        private Rect mWindowRect;
        /// <summary>
        /// Full page size at the current zoom, passed to the renderer as the window size.
        /// </summary>
        private Rect mPdfRenderWindowRect;
        /// <summary>
        /// Visible part of the page: start_x/start_y move with scrolling, while width/height are
        /// reset to the render rect by RenderPage.
        /// </summary>
        private BitmapFrame mPdfRenderFrame;
        private PDFFile mPdfFile; 
        private PdfDocHandle mDocHandle;
        private PdfPageHandle mPageHandle;
        /// <summary>
        /// -1 until a document opens; NextPage, PrevPage and MovePage use this and the page count
        /// to refuse moves.
        /// </summary>
        private int mPageIndex;
        private int mTotalPageCount;
        /// <summary>
        /// Multiplier applied to every size and offset just before the engine render, so stored
        /// values stay unscaled; set to 1 in the constructor.
        /// </summary>
        private double mDensityRate;
        private int mZoomParcent;
        private int mMaxZoomParcent;
        private int mMinZoomParcent;
        private int mScrollValue;
        /// <summary>
        /// True between TouchDown and TouchUp; gates TouchMove.
        /// </summary>
        private bool isTouch;
        /// <summary>
        /// Passed on each load attempt; empty until SetPassword.
        /// </summary>
        private string mPassword = "";

        public PdfViewer(int width, int height)
        {
            updateScreenFromStreamToApp = null;
            notifyFilePasswordProtectedToApp = null;

            mWindowRect = new Rect(0, 0, width, height);
            mPdfRenderWindowRect = new Rect(0, 0, 0, 0);
            mPdfFile = new PDFFile();
            mDocHandle = new PdfDocHandle();
            mPageHandle = new PdfPageHandle();
            mPageIndex = -1;
            mTotalPageCount = -1;
            mZoomParcent = DEFAULT_ZOOM_PARCENT;
            mScrollValue = DEFAULT_SCROLL_VALUE;
            mMaxZoomParcent = DEFAULT_MAX_ZOOM_PARCENT;
            mMinZoomParcent = DEFAULT_MIN_ZOOM_PARCENT;

            mPdfRenderFrame = new BitmapFrame();
            mPdfRenderFrame.height = 0;
            mPdfRenderFrame.width = 0;

            mDensityRate = 1;

            isTouch = false;            
        }

        public bool Initialize(int memSize)
        {
            bool result = PdfBase.Initialize(memSize);
            return result;
        }

        public bool InitFontPath(string path)
        {
            return PdfBase.InitFont(path);
        }

        /// <summary>
        /// Page is closed before its document and both before engine shutdown; close errors are
        /// swallowed so Finalize still runs.
        /// </summary>
        public void Cleanup()
        { 
            try
            {
                PdfPage.ClosePage(mPageHandle);
            }
            catch (Exception ex)
            { 
            }

            try
            {
                PdfDocument.CloseDocument(mDocHandle);
            }
            catch (Exception ex)
            { 
            }

            PdfBase.Finalize();
        }

        public int GetWidth()
        {
            // After any render this equals the truncated zoomed page width in unscaled units.
            if(mPdfRenderFrame==null)
            {
                return -1;
            }
            return mPdfRenderFrame.width;
        }

        public int GetHeight()
        {
            if (mPdfRenderFrame == null)
            {
                return -1;
            }
            return mPdfRenderFrame.height;
        }

        public bool ChangeScreenSize(int width, int height)
        {
            // Replaces the render rect with the 100% fitted size for the new window without
            // rendering or touching mZoomParcent, so GetZoomParcent keeps reporting the old
            // percent until the next zoom or fit.
            mWindowRect = new Rect(0, 0, width, height);

            mPdfRenderWindowRect = GetPdfBaseRect(mPageHandle, mWindowRect);
            return true;
        }

        public bool SetDocumentFile(byte[] file, string path)
        {
            // Only stores the data; null is refused here, while an empty array is accepted and
            // later refused by OpenDocument.
            if(file == null)
            {
                return false;
            }
            mPdfFile.file = file;
            mPdfFile.path = path;
            return true;
        }

        public bool OpenDocument()
        {
            bool loadSuccess = false;

            // Relies on SetDocumentFile having stored an array first.
            if (mPdfFile.file.Length == 0)
            {
                return false;
            }
            PdfDocHandle newDocHandle;
            // The new document is loaded before anything is closed, so a failed load leaves the
            // current document and page as they were.
            try
            {
                newDocHandle = PdfDocument.LoadDocumentFromMemoryAsync(mPdfFile.file, mPdfFile.path, mPassword);
            } 
            catch (PasswordException ex)
            {
                // mPassword is passed on each attempt, so after this notification, calling
                // SetPassword and then OpenDocument again retries with the new password.
                if (notifyFilePasswordProtectedToApp != null)
                {
                    notifyFilePasswordProtectedToApp();
                }
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }

            // The old page is closed only if it holds a pointer; errors closing the old document
            // are swallowed so the new one is still installed.
            if (mPageHandle.pointer != 0)
            {
                PdfPage.ClosePage(mPageHandle);
            }
            try
            {
                PdfDocument.CloseDocument(mDocHandle);
            }
            catch (Exception)
            {
            }
            mDocHandle = newDocHandle;

            // A fresh document always starts at page 0, and SetFitPage then resets zoom and scroll
            // origin.
            mTotalPageCount = PdfDocument.GetPageCount(mDocHandle);
            mPageIndex = 0;
            mPageHandle = PdfPage.LoadPage(mDocHandle, mPageIndex);
            loadSuccess = PdfPage.ParsePage(mPageHandle, false);
            // On a parse failure the new document stays installed with mPageIndex at 0.
            if (!loadSuccess)
            {
                return false;
            }

            return SetFitPage();
        }

        public bool SetPassword(string password)
        {
            mPassword = password;
            return true;
        }

        public bool MovePage(int page)
        { 
            // Accepts 0-based indexes from 0 to count-1; e.g. with 5 pages, page 5 gives 6 > 5 and
            // is refused. With no document the count is -1, so every index fails.
            if(page < 0 || page + 1 > mTotalPageCount)
            {
                return false;
            }
            mPageIndex = page;

            // Zoomed size and scroll origin carry over to the new page because the same render
            // rect and frame are reused.
            return MovePage(mPdfRenderFrame, mPdfRenderWindowRect, mDocHandle, mPageIndex, mDensityRate);
        }

        public bool NextPage()
        {
            // Refuses when no document is open (either value -1) or on the last page, e.g. count
            // 3, index 2 gives 3 >= 3.
            if(mPageIndex < 0 || mTotalPageCount < 0 || mPageIndex + 1 >= mTotalPageCount)
            {
                return false;
            }
            else
            {
                mPageIndex++;
            }

            return MovePage(mPdfRenderFrame,  mPdfRenderWindowRect, mDocHandle, mPageIndex, mDensityRate);
        }

        public bool PrevPage()
        {
            if (mTotalPageCount < 0 || mPageIndex <= 0)
            {
                return false;
            }
            else
            {
                mPageIndex--;
            }

            return MovePage(mPdfRenderFrame, mPdfRenderWindowRect, mDocHandle, mPageIndex, mDensityRate);
        }

        public bool ChangeZoomParcent(int zoomParcent)
        {
            // Clamps to 20..300 by default; the size then scales from the fitted base rect, e.g.
            // base 750x1000 at 150 gives 1125x1500. The scroll origin is kept.
            if(mMaxZoomParcent <= zoomParcent)
            {
                zoomParcent = mMaxZoomParcent;
            }
            if (mMinZoomParcent >= zoomParcent)
            {
                zoomParcent = mMinZoomParcent;
            }

            mZoomParcent = zoomParcent;
            Rect baseRect = GetPdfBaseRect(mPageHandle, mWindowRect);
            mPdfRenderWindowRect.width = baseRect.width * zoomParcent/100;
            mPdfRenderWindowRect.height = baseRect.height * zoomParcent / 100;

            return RenderPage(mPdfRenderFrame, mPageHandle, mPdfRenderWindowRect, mDensityRate);
        }

        public int GetZoomParcent()
        {
            return mZoomParcent;
        }

        public int CurrentPage
        {
            // 1-based view of mPageIndex. The setter neither validates nor loads a page; it only
            // changes where the next NextPage or PrevPage steps from.
            get { return mPageIndex + 1;}
            set { mPageIndex = (value - 1); }
        }

        public int GetTotalPage()
        {
            return mTotalPageCount;
        }

        // fit page
        public bool SetFitPage()
        {
            // Chooses the fit mode by comparing page-to-window ratios. Page 600x800 in window
            // 1000x1000 gives 0.6 < 0.8, so the page is relatively taller and fits height. 800x600
            // gives 0.8 > 0.6 and fits width; ties fit width.
            double pageWidth = PdfPage.GetPageWidth(mPageHandle);
            double pageHeight = PdfPage.GetPageHeight(mPageHandle);
            double rateSizeHeight = pageWidth / mWindowRect.width;
            double rateSizeWidth = pageHeight / mWindowRect.height;
            bool result = false;

            if (rateSizeHeight < rateSizeWidth)
            {
                result = SetFitHeight();
            }
            else
            {
                result = SetFitWidth();
            }
 
            return result;
        }

        public bool SetFitHeight()
        { 
            return FitHeight(mPageHandle, mPdfRenderFrame, mWindowRect, mDensityRate);
        }

        public bool SetFitWidth()
        { 
            return FitWidth(mPageHandle, mPdfRenderFrame, mWindowRect, mDensityRate);
        }

        public void SetUpdateScreenFromStreamToApp(UpdateScreenFromStream method)
        {
            // Without this callback RenderPage returns false after rendering, so every call that
            // ends in a render reports failure.
            updateScreenFromStreamToApp = method; 
        }

        public void SetNotifyFilePasswordProtectedDelegate(NotifyFilePasswordProtectedDelegate method)
        {
            notifyFilePasswordProtectedToApp = method;
        }

        public bool KeyMoveDown()
        {
            // Positive dy moves the viewport origin down the page; key and touch scrolling share
            // ScrollXY.
            bool result = ScrollXY(mPageHandle, mPdfRenderFrame, mPdfRenderWindowRect, 0, mScrollValue, mDensityRate);
            return result;
        }
     
        public bool KeyMoveLeft()
        {
            bool result = ScrollXY(mPageHandle, mPdfRenderFrame, mPdfRenderWindowRect, -mScrollValue, 0, mDensityRate);
            return result;
        }

        public bool KeyMoveRight()
        {
            bool result = ScrollXY(mPageHandle, mPdfRenderFrame, mPdfRenderWindowRect, mScrollValue, 0, mDensityRate);
            return result;
        }

        public bool KeyMoveUp()
        {
            bool result = ScrollXY(mPageHandle, mPdfRenderFrame, mPdfRenderWindowRect, 0, -mScrollValue, mDensityRate);
            return result;
        }

        public void SetScrollValue(int value)
        {
            mScrollValue = value;
        }

        public int GetScrollValue()
        {
            return mScrollValue;
        }

        public bool TouchDown()
        {
            // Starts a gesture; TouchMove and TouchUp do nothing and return false unless this was
            // called first.
            isTouch = true;
            return true;
        }

        public bool TouchMove(int dx, int dy)
        {
            bool result = false;
            if(isTouch)
            {
                // Deltas are added to the origin with the same sign convention as the key moves.
                result = ScrollXY(mPageHandle, mPdfRenderFrame, mPdfRenderWindowRect, dx, dy, mDensityRate);
            }
            return result;
        }

        public bool TouchUp(int dx, int dy)
        {
            bool result = false;
            if(isTouch)
            {
                // Applies the final delta and then ends the gesture.
                result = ScrollXY(mPageHandle, mPdfRenderFrame, mPdfRenderWindowRect, dx, dy, mDensityRate);
                isTouch = false;
            }
            return result;
        }

        private bool MovePage(BitmapFrame frame, Rect window, PdfDocHandle handle, int index, double densityRate)
        {
            // Closes and replaces the field mPageHandle, while the page is loaded from the handle
            // argument; a parse failure returns false without rendering.
            if (mPageHandle.pointer != 0)
            {
                PdfPage.ClosePage(mPageHandle);
            }

            mPageHandle = PdfPage.LoadPage(handle, index);
            bool loadSuccess = PdfPage.ParsePage(mPageHandle, false);
            if(!loadSuccess)
            {
                return false;
            }
            return RenderPage(frame, mPageHandle, window, densityRate);
        }

        // private method
        //******************************************************************************
        private bool RenderPage(BitmapFrame frame, PdfPageHandle pHandle, Rect pdfWindowRect, double densityRate)
        {
            // The viewport size always follows the render rect, truncated, e.g. 1125.6 becomes
            // 1125.
            frame.width = (int)pdfWindowRect.width;
            frame.height = (int)pdfWindowRect.height;

            byte[] sendStreamToApp = RenderPageToStream(frame, mPageHandle, pdfWindowRect, densityRate);
            if (updateScreenFromStreamToApp != null)
            {
                updateScreenFromStreamToApp(sendStreamToApp);
            }
            else
                return false;
            return true;
        }

        private string RenderPageToString(BitmapFrame pdfRenderFrame, PdfPageHandle pHandle, Rect window, double densityRate)
        {
            string result = null;

            int winodwWidth = (int)((double)window.width * densityRate);
            int winodwHeight = (int)((double)window.height * densityRate);

            BitmapFrame frame = new BitmapFrame();
            frame.start_x = (int)((double)pdfRenderFrame.start_x * densityRate);
            frame.start_y = (int)((double)pdfRenderFrame.start_y * densityRate);
            frame.width = (int)((double)pdfRenderFrame.width * densityRate);
            frame.height = (int)((double)pdfRenderFrame.height * densityRate);
            
            byte[] pdfView = PdfView.RenderPage(frame, pHandle, winodwWidth, winodwHeight, 0);
            result = Converter.GetBase64FromByteData(pdfView);

            return result;
        }

        /// <summary>
        /// Builds a scaled copy so the stored frame stays unscaled; with density 2, window 750x1000
        /// becomes 1500x2000 and start_x 20 becomes 40, with any fraction truncated after scaling.
        /// </summary>
        private byte[] RenderPageToStream(BitmapFrame pdfRenderFrame, PdfPageHandle pHandle, Rect window, double densityRate)
        {
            byte[] result = null;

            int winodwWidth = (int)((double)window.width * densityRate);
            int winodwHeight = (int)((double)window.height * densityRate);

            BitmapFrame frame = new BitmapFrame();
            frame.start_x = (int)((double)pdfRenderFrame.start_x * densityRate);
            frame.start_y = (int)((double)pdfRenderFrame.start_y * densityRate);
            frame.width = (int)((double)pdfRenderFrame.width * densityRate);
            frame.height = (int)((double)pdfRenderFrame.height * densityRate);

            result = PdfView.RenderPage(frame, pHandle, winodwWidth, winodwHeight, 0);

            return result;
        }

        private bool ScrollXY(PdfPageHandle pHandle, BitmapFrame frame, Rect pdfWindowRect, int dx, int dy, double densityRate)
        {
            // Offsets accumulate across calls and are not bounded here; only the origin moves,
            // while size and zoom stay as they are.
            frame.start_x += dx;
            frame.start_y += dy;

            return RenderPage(frame, pHandle, pdfWindowRect, densityRate);
        }

        private bool FitHeight(PdfPageHandle handle, BitmapFrame frame, Rect window, double densityRate)
        {
            // Zoom is window height over base height. Page 800x600 in window 1000x1000 gets a
            // width-fitted base of 1000x750, so rateZoom is 1.333, the render rect becomes
            // 1333.3x1000 and the zoom 133. A height-fitted base gives 100.
            double pageWidth = PdfPage.GetPageWidth(handle);
            double pageHeight = PdfPage.GetPageHeight(handle);
            double rateSize = pageWidth / pageHeight;

            frame.height = (int)window.height;
            frame.width = (int)(window.height * rateSize);
            // RenderPage replaces the width and height set above with the render rect's truncated
            // size, so the reset to the top-left corner is the lasting effect on the frame.
            frame.start_x = 0;
            frame.start_y = 0;

            Rect baseRect = GetPdfBaseRect(handle, window);
            double rateZoom = window.height / baseRect.height;
            mPdfRenderWindowRect.height = window.height;
            mPdfRenderWindowRect.width = baseRect.width * rateZoom;
            mZoomParcent = (int)(rateZoom*100);

            return RenderPage(frame, handle, mPdfRenderWindowRect, densityRate);
        }

        private bool FitWidth(PdfPageHandle handle, BitmapFrame frame, Rect window, double densityRate)
        {
            // Mirrors FitHeight on the width. Page 600x800 in window 1000x1000 gets a base of
            // 750x1000, so rateZoom is 1.333 and the render rect becomes 1000x1333.3. The frame
            // size uses mWindowRect, which is what the only caller passes as window.
            double pageWidth = PdfPage.GetPageWidth(handle);
            double pageHeight = PdfPage.GetPageHeight(handle);
            double rateSize = pageWidth / pageHeight;

            frame.width = (int)mWindowRect.width;
            frame.height = (int)(mWindowRect.width / rateSize);
            frame.start_x = 0;
            frame.start_y = 0;

            Rect baseRect = GetPdfBaseRect(handle, window);
            double rateZoom = window.width / baseRect.width;
            mPdfRenderWindowRect.width = window.width;
            mPdfRenderWindowRect.height = baseRect.height * rateZoom;
            mZoomParcent = (int)(rateZoom * 100);

            return RenderPage(frame, handle, mPdfRenderWindowRect, densityRate);
        }

        private Rect GetPdfBaseRect(PdfPageHandle handle, Rect window)
        {
            // Largest page-aspect size fitting the window, with x and y left at 0. The ratio test
            // uses the window argument but the sizes come from mWindowRect; every caller passes
            // mWindowRect, so they agree. Example: 600x800 in 1000x1000 gives 750x1000.
            Rect resultRect = new Rect();
            double pageWidth = PdfPage.GetPageWidth(handle);
            double pageHeight = PdfPage.GetPageHeight(handle);
            double rateSize = pageWidth / pageHeight;

            double rateSizeHeight = pageWidth / window.width;
            double rateSizeWidth = pageHeight / window.height;

            if (rateSizeHeight < rateSizeWidth)
            {
                resultRect.height = mWindowRect.height;
                resultRect.width = mWindowRect.height * rateSize;
            }
            else
            {
                resultRect.width = mWindowRect.width;
                resultRect.height = mWindowRect.width / rateSize;
            }

            return resultRect;
        }
    }

    /// <summary>
    /// Holds the bytes and path stored by SetDocumentFile; both go to the engine on each
    /// OpenDocument.
    /// </summary>
    struct PDFFile
    {
        public byte[] file;
        public string path;
    }
}
