/*
 * Wraps one natively allocated DocViewerGlue object behind a managed API for loading documents,
 * paging, zoom, touch and key input, rendering and callback registration. initialize allocates the
 * glue, runs DocViewerGlue.Init with the two heap sizes, sets the screen size and a starting zoom
 * of 100. finalize runs Uninit, releases the block and clears the pointer. Most other methods
 * forward to the glue through the single mGlue pointer and return false or 0, or do nothing, when
 * it is null, so calls made before initialize or after finalize have no effect. String arguments
 * are converted with NativeRuntime.string2char before they reach the glue.
 */
using System.Runtime.InteropServices;

namespace DocViewerEngineRuntime
{
    public sealed unsafe class DocVEngine
    {
        /// <summary>
        /// No native memory exists until initialize runs, so every null-guarded method is a no-op
        /// on a freshly built instance.
        /// </summary>
        public DocVEngine()
        {
            this.mGlue = null;
        }

        /// <summary>
        /// Each [return: MarshalAs(UnmanagedType.U1)] has the bool result marshalled as a single
        /// byte when the method is reached through interop.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool initialize(int heapSize, int extHeapSize, int screenWidth, int screenHeight)
        {
            // The block obtained here is owned by this instance and is released only by finalize.
            DocViewerGlue* docViewerGlue = (DocViewerGlue*)NativeRuntime.@new(976u);
            this.mGlue = docViewerGlue;
            // If allocation returns null, initialize returns false and mGlue stays null, so the
            // null-guarded methods keep doing nothing.
            if (docViewerGlue != null)
            {
                DocViewerGlue.Init(docViewerGlue, heapSize, extHeapSize);
                bool result;
                // When screen setup fails, the glue stays allocated and initialized, so the caller
                // still has to call finalize to release it.
                if (!this.mGlue->initScreenSize(screenWidth, screenHeight))
                {
                    result = false;
                    return result;
                }
                else
                {
                    // The overall result of initialize is whether the glue accepts a starting zoom
                    // of 100; no Access_UpdateView follows here, unlike changeZoomParcent.
                    result = this.mGlue->setZoomParcent(100);
                    return result;
                }
            }

            return false;
        }

        /// <summary>
        /// This is an ordinary public method, not the runtime finalizer, so the native block is
        /// released only when a caller invokes it explicitly.
        /// </summary>
        public void finalize()
        {
            DocViewerGlue* ptr = this.mGlue;
            if (ptr != null)
            {
                DocViewerGlue.Uninit(ptr);
                ptr = this.mGlue;
                if (ptr != null)
                {
                    NativeRuntime.delete(ptr);
                    // Clearing the pointer turns a second finalize call, and every null-guarded
                    // method afterwards, into a no-op instead of a use of freed memory.
                    this.mGlue = null;
                }
            }
        }

        /// <summary>
        /// Dereferences mGlue with no null check, so initialize must have succeeded first; the same
        /// precondition holds for initScreenSize, setScreenSize, getScaledWidth and
        /// getScaledHeight.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool initFont(string fontPath)
        {
            return this.mGlue->initFont(NativeRuntime.string2char(fontPath));
        }

        /// <summary>
        /// initialize already calls the glue's initScreenSize with its own screen arguments before
        /// it sets the zoom.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool initScreenSize(int width, int height)
        {
            return this.mGlue->initScreenSize(width, height);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool setScreenSize(int width, int height)
        {
            checked
            {
                return this.mGlue->setScreenSize(width, height);
            }
        }

        /// <summary>
        /// Returns false without calling the glue when either the engine or the path is null;
        /// otherwise it returns the glue's own result.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool setFilePath(string filePath)
        {
            checked
            {
                bool result;
                if (this.mGlue != null && filePath != null)
                {
                    sbyte* s = NativeRuntime.string2char(filePath);
                    result = this.mGlue->setFilePath(s);
                    return result;
                }

                result = false;
                return result;
            }
        }

        /// <summary>
        /// Follows the same null rules as setFilePath, but passes the converted path to the glue's
        /// setPrintFilePath.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool setPrintFilePath(string filePath)
        {
            checked
            {
                bool result;
                if (this.mGlue != null && filePath != null)
                {
                    result = this.mGlue->setPrintFilePath(NativeRuntime.string2char(filePath));
                    return result;
                }

                result = false;
                return result;
            }
        }

        /// <summary>
        /// Returns false when there is no engine; otherwise it passes on whatever the glue's
        /// openDocument reports.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool openDocument()
        {
            DocViewerGlue* ptr = this.mGlue;
            checked
            {
                bool result;
                if (ptr == null)
                {
                    result = false;
                    return result;
                }

                result = this.mGlue->openDocument();
                return result;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool checkTimer()
        {
            DocViewerGlue* ptr = this.mGlue;
            bool result;
            if (ptr == null)
            {
                result = false;
                return result;
            }

            result = this.mGlue->checkTimer();
            return result;
        }

        /// <summary>
        /// Unlike checkTimer, which calls a member of the glue, this hands the raw pointer to the
        /// static DocViewerGlue.onTimer.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool onTimer()
        {
            DocViewerGlue* ptr = this.mGlue;
            checked
            {
                bool result;
                if (ptr == null)
                {
                    result = false;
                    return result;
                }

                result = DocViewerGlue.onTimer(ptr);
                return result;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool setPassword(string passwd)
        {
            // The && short-circuits, so with no engine it returns false before the password is
            // converted.
            return this.mGlue != null && this.mGlue->setPassword(NativeRuntime.string2char(passwd));
        }

        /// <summary>
        /// The result only shows whether an engine existed: it is true whenever mGlue is set,
        /// because nothing from clearImageData is checked.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool freeImageBuffer()
        {
            checked
            {
                bool result;
                if (mGlue == null)
                {
                    result = false;
                    return result;
                }

                DocViewerGlue.clearImageData(this.mGlue);
                result = true;
                return result;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool nextPage()
        {
            DocViewerGlue* ptr = this.mGlue;
            checked
            {
                bool result;
                if (ptr == null)
                {
                    result = false;
                    return result;
                }

                result = this.mGlue->nextPage();
                return result;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool prevPage()
        {
            DocViewerGlue* ptr = this.mGlue;
            checked
            {
                bool result;
                if (ptr == null)
                {
                    result = false;
                    return result;
                }

                result = this.mGlue->prevPage();
                return result;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool movePage(int pn)
        {
            DocViewerGlue* ptr = this.mGlue;
            checked
            {
                bool result;
                if (ptr == null)
                {
                    result = false;
                    return result;
                }

                result = this.mGlue->movePage(pn);
                return result;
            }
        }

        /// <summary>
        /// Returns 0 when there is no engine, else the glue's page count.
        /// </summary>
        public int getTotalPage()
        {
            int result;
            if (this.mGlue == null)
            {
                result = 0;
            }
            else
            {
                result = this.mGlue->getTotalPage();
            }

            return result;
        }

        /// <summary>
        /// Returns 0 when there is no engine, else the glue's getCurrentPageNum.
        /// </summary>
        public int getCurrentPage()
        {
            int result;
            if (this.mGlue == null)
            {
                result = 0;
            }
            else
            {
                result = this.mGlue->getCurrentPageNum();
            }

            return result;
        }

        /// <summary>
        /// Returns the glue's getOriPageWidth value with no null guard; getScaledHeight likewise
        /// returns getOriPageHeigth.
        /// </summary>
        public int getScaledWidth()
        {
            return this.mGlue->getOriPageWidth();
        }

        public int getScaledHeight()
        {
            return this.mGlue->getOriPageHeigth();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool changeZoomParcent(int zoomParcent)
        {
            checked
            {
                DocViewerGlue* ptr = this.mGlue;
                bool result;
                if (ptr == null)
                {
                    result = false;
                    return result;
                }

                if (!this.mGlue->setZoomParcent(zoomParcent))
                {
                    result = false;
                    return result;
                }

                NativeRuntime.Access_UpdateView(&this.mGlue->mAccess);
                result = true;
                return result;
            }
        }

        /// <summary>
        /// Reports 0 with no engine; after a successful initialize the glue has been given 100.
        /// </summary>
        public int getZoomParcent()
        {
            int result;
            if (this.mGlue == null)
            {
                result = 0;
            }
            else
            {
                result = this.mGlue->getZoomParcent();
            }

            return result;
        }

        /// <summary>
        /// setFitPage, setFitHeight and setFitWidth each return the glue's result directly, and
        /// none is followed by an Access_UpdateView call here.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool setFitPage()
        {
            DocViewerGlue* ptr = this.mGlue;
            checked
            {
                bool result;
                if (ptr == null)
                {
                    result = false;
                    return result;
                }

                result = this.mGlue->setFitPage();
                return result;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool setFitHeight()
        {
            DocViewerGlue* ptr = this.mGlue;
            checked
            {
                bool result;
                if (ptr == null)
                {
                    result = false;
                    return result;
                }

                result = this.mGlue->setFitHeight();
                return result;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool setFitWidth()
        {
            DocViewerGlue* ptr = this.mGlue;
            checked
            {
                bool result;
                if (ptr == null)
                {
                    result = false;
                    return result;
                }

                result = this.mGlue->setFitWidth();
                return result;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool onTouchMove(int dx, int dy)
        {
            checked
            {
                DocViewerGlue* ptr = this.mGlue;
                bool result;
                if (ptr == null)
                {
                    result = false;
                    return result;
                }

                result = DocViewerGlue.onTouchMove(ptr, dx, dy);
                return result;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool onTouchDown()
        {
            DocViewerGlue* ptr = this.mGlue;
            checked
            {
                bool result;
                if (ptr == null)
                {
                    result = false;
                    return result;
                }

                result = DocViewerGlue.onTouchDown(ptr);
                return result;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool onTouchUp(int dx, int dy)
        {
            checked
            {
                DocViewerGlue* ptr = this.mGlue;
                bool result;
                if (ptr == null)
                {
                    result = false;
                    return result;
                }

                result = DocViewerGlue.onTouchUp(ptr, dx, dy);
                return result;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool keyMoveDown()
        {
            DocViewerGlue* ptr = this.mGlue;
            checked
            {
                bool result;
                if (ptr == null)
                {
                    result = false;
                    return result;
                }

                result = this.mGlue->keyMoveDown();
                return result;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool keyMoveUp()
        {
            DocViewerGlue* ptr = this.mGlue;
            checked
            {
                bool result;
                if (ptr == null)
                {
                    result = false;
                    return result;
                }

                result = this.mGlue->keyMoveUp();
                return result;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool keyMoveLeft()
        {
            DocViewerGlue* ptr = this.mGlue;
            checked
            {
                bool result;
                if (ptr == null)
                {
                    result = false;
                    return result;
                }

                result = DocViewerGlue.keyMoveLeft(ptr);
                return result;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool keyMoveRight()
        {
            DocViewerGlue* ptr = this.mGlue;
            checked
            {
                bool result;
                if (ptr == null)
                {
                    result = false;
                    return result;
                }

                result = DocViewerGlue.keyMoveRight(ptr);
                return result;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool setScrollValue(int value)
        {
            checked
            {
                DocViewerGlue* ptr = this.mGlue;
                bool result;
                if (ptr == null)
                {
                    result = false;
                    return result;
                }

                DocViewerGlue.setScrollValue(ptr, value);
                result = true;
                return result;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool getPageBufferOfPage(int page, int width, int height, int zoom)
        {
            checked
            {
                DocViewerGlue* ptr = this.mGlue;
                bool result;
                if (ptr == null)
                {
                    result = false;
                    return result;
                }

                // width and height are reinterpreted as uint without overflow checking; for
                // example, -1 arrives as 4294967295 rather than throwing inside the checked block.
                result = this.mGlue->getPageBufferOfPage(page, unchecked((uint)width), unchecked((uint)height), zoom);
                return result;
            }
        }

        /// <summary>
        /// bufferPointer is an int handed straight to RenderDIBToBuffer. The method returns 0 with
        /// no engine, otherwise the glue's int result.
        /// </summary>
        public int renderImageToBuffer(int bufferPointer, int width, int height)
        {
            checked
            {
                int result;
                if (this.mGlue == null)
                {
                    result = 0;
                    return result;
                }

                result = this.mGlue->RenderDIBToBuffer(bufferPointer, width, height);
                return result;
            }
        }

        /// <summary>
        /// Each notify setter stores an int identifying a callback on the glue only while an engine
        /// exists, so registrations made before initialize or after finalize are dropped without
        /// notice.
        /// </summary>
        public void setNotifyInitCompleteMethod(int method)
        {
            DocViewerGlue* ptr = this.mGlue;
            if (ptr != null)
            {
                this.mGlue->setNotifyInitCompleteMethod(method);
            }
        }

        public void setNotifyDocumentLoaded(int method)
        {
            DocViewerGlue* ptr = this.mGlue;
            if (ptr != null)
            {
                this.mGlue->setNotifyDocumentLoaded(method);
            }
        }

        public void setNotifyFileNotSupported(int method)
        {
            DocViewerGlue* ptr = this.mGlue;
            if (ptr != null)
            {
                this.mGlue->setNotifyFileNotSupported(method);
            }
        }

        /// <summary>
        /// setNotifyFileCorrupt, setNotifyOutOfMemory and setNotifyErrorCritical write the glue's
        /// fields directly instead of going through a glue setter.
        /// </summary>
        public void setNotifyFileCorrupt(int method)
        {
            DocViewerGlue* ptr = this.mGlue;
            if (ptr != null)
            {
                this.mGlue->mNotifyFileCorrupt = method;
            }
        }

        public void setNotifyOutOfMemory(int method)
        {
            DocViewerGlue* ptr = this.mGlue;
            if (ptr != null)
            {
                this.mGlue->mNotifyOutOfMemory = method;
            }
        }

        public void setNotifyErrorCritical(int method)
        {
            DocViewerGlue* ptr = this.mGlue;
            if (ptr != null)
            {
                this.mGlue->mNotifyErrorCritical = method;
            }
        }

        public void setNotifyFilePasswordProtected(int method)
        {
            DocViewerGlue* ptr = this.mGlue;
            if (ptr != null)
            {
                this.mGlue->setNotifyFilePasswordProtected(method);
            }
        }

        public void setNotifyFilePasswordNotSupport(int method)
        {
            DocViewerGlue* ptr = this.mGlue;
            if (ptr != null)
            {
                this.mGlue->setNotifyFilePasswordNotSupport(method);
            }
        }

        public void setNotifyStartOfDrawPage(int method)
        {
            DocViewerGlue* ptr = this.mGlue;
            if (ptr != null)
            {
                this.mGlue->setNotifyStartOfDrawPage(method);
            }
        }

        public void setNotifyEndOfPageDraw(int method)
        {
            DocViewerGlue* ptr = this.mGlue;
            if (ptr != null)
            {
                this.mGlue->setNotifyEndOfPageDraw(method);
            }
        }

        public void setNotifyLastPageOfDoc(int method)
        {
            DocViewerGlue* ptr = this.mGlue;
            if (ptr != null)
            {
                this.mGlue->setNotifyLastPageOfDoc(method);
            }
        }

        public void setNotifyFirstPageOfDoc(int method)
        {
            DocViewerGlue* ptr = this.mGlue;
            if (ptr != null)
            {
                this.mGlue->setNotifyFirstPageOfDoc(method);
            }
        }

        public void setUpdateScreen(int method)
        {
        }

        /// <summary>
        /// Screen-buffer update callbacks are registered on the glue through this method.
        /// </summary>
        public void setUpdateScreenBuffer(int method)
        {
            DocViewerGlue* ptr = this.mGlue;
            if (ptr != null)
            {
                this.mGlue->setUpdateScreenBuffer(method);
            }
        }

        public void setUpdateProgress(int method)
        {
            DocViewerGlue* ptr = this.mGlue;
            if (ptr != null)
            {
                this.mGlue->setUpdateProgress(method);
            }
        }

        public void setNotifyPageBufferSuccess(int method)
        {
            DocViewerGlue* ptr = this.mGlue;
            if (ptr != null)
            {
                this.mGlue->setNotifyPageBufferSuccess(method);
            }
        }

        public void setNotifyPageBufferError(int method)
        {
            DocViewerGlue* ptr = this.mGlue;
            if (ptr != null)
            {
                this.mGlue->setNotifyPageBufferError(method);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool writeToStorageWithName(string filename, int buffer, int length)
        {
            checked
            {
                bool result;
                if (this.mGlue == null)
                {
                    result = false;
                    return result;
                }

                result = this.mGlue->writeToStorageWithName(NativeRuntime.string2char(filename), buffer, length);
                return result;
            }
        }

        /// <summary>
        /// Returns nothing, so with no engine the call is silently ignored.
        /// </summary>
        public void deleteFromStorageWithName(string filename)
        {
            checked
            {
                if (this.mGlue != null)
                {
                    this.mGlue->deleteFromStorageWithName(NativeRuntime.string2char(filename));
                }
            }
        }

        /// <summary>
        /// This is the only reference to the native glue. It is null before initialize, after a
        /// failed allocation and after finalize, and the guarded methods test it for exactly those
        /// states.
        /// </summary>
        private DocViewerGlue* mGlue;
    }
}
