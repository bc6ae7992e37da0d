namespace DocumentViewer
{
	using DocViewerEngineRuntime;
	using System;
	using System.Runtime.InteropServices;
	using Util;

	struct Rect
	{
		public double x, y, width, height;
		public Boolean IsEmpty { get { return width * height == 0.0; } }
		public Rect(double x, double y, double width, double height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	};

	struct Size
	{
		public double width, height;
		public Boolean IsEmpty { get { return width * height == 0.0; } }
		public Size(double width, double height) { this.width = width; this.height = height; }
	};

	public class DocViewer
	{
		const int DEFAULT_MAX_ZOOM_PARCENT = 400;
		const int DEFAULT_MIN_ZOOM_PARCENT = 20;

		///! Graphic Ratio
		const float DEFAULT_GRAPHIC_RATIO                   = 1.0f;
		const float DEFAULT_RESIZE_RATIO                    = 0.8f;

		///! delegate define
		public delegate void NotifyCallback();
		public delegate void NotifyParamCallback(IntPtr bufferPointer);
		public delegate void ScreenBuffer(IntPtr bufferPointer, int width, int height, int bufferLength);
		
		public delegate void NotifyFilePasswordProtectedDelegate();
		public delegate void UpdateScreenFromStream(byte[] stream);

		///! Method
		ScreenBuffer              updateScreenWithBufferMethod;
		NotifyCallback            notifyInitCompleteMethod; 
		NotifyCallback            notifyFileNotSupportedMethod; 
		NotifyCallback            notifyDocumentLoadedMethod;
		NotifyCallback            notifyStartOfDrawPageMethod;
		NotifyCallback            notifyEndOfPageDrawMethod;
		NotifyCallback            notifyFirstPageOfDocMethod;
		NotifyCallback            notifyLastPageOfDocMethod;
		NotifyParamCallback       notifyPageBufferSuccessMethod;
		NotifyCallback            notifyPageBufferErrorMethod;
		NotifyCallback            notifyFilePasswordProtectedMethod;
		NotifyCallback            notifyFileCorruptedMethod;
		
		///! Callback Method to APP Class
		UpdateScreenFromStream    updateScreenFromStreamToApp;
		NotifyFilePasswordProtectedDelegate notifyFilePasswordProtectedToApp;

		///! Engine
		DocVEngine engine;

		///! State Flag
		bool initFlag;
		bool loadFlag;

		///! request Flag
		bool isRequestImage;

		///! Document Info
		string documentPath;
		int    mMaxZoomParcent;
		int    mMinZoomParcent;
	
		///! Screen Size
		Rect   mWindowRect;

		ImageQueue      mImageQueue;
		ImageQueueItem  currentPageState;

		public DocViewer(int heapSize, int extHeapSize, int width, int height )
		{			
			mWindowRect = new Rect( 0.0, 0.0, (double)width, (double)height );			
			engine      = new DocVEngine();
     		engine.initialize( heapSize, extHeapSize,
				               (int)((float)width  * DEFAULT_GRAPHIC_RATIO), 
					           (int)((float)height * DEFAULT_GRAPHIC_RATIO) );
			
			documentPath                      = null;
			updateScreenWithBufferMethod      = new ScreenBuffer(UpdateScreenBuffer);
			notifyInitCompleteMethod          = new NotifyCallback(NotifyInitComplete);
			notifyFileNotSupportedMethod      = new NotifyCallback(NotifyFileNotSupported);
			notifyDocumentLoadedMethod        = new NotifyCallback(NotifyDocumentLoaded);
			notifyStartOfDrawPageMethod       = new NotifyCallback(NotifyStartOfDrawPage);
			notifyEndOfPageDrawMethod         = new NotifyCallback(NotifyEndOfPageDraw);
			notifyFirstPageOfDocMethod        = new NotifyCallback(NotifyFirstPageOfDoc);
			notifyLastPageOfDocMethod         = new NotifyCallback(NotifyLastPageOfDoc);
			notifyPageBufferSuccessMethod     = new NotifyParamCallback(NotifyPageBufferSuccess);
			notifyPageBufferErrorMethod       = new NotifyCallback(NotifyPageBufferError);
			notifyFilePasswordProtectedMethod = new NotifyCallback(NotifyFilePasswordProtected);
			notifyFileCorruptedMethod         = new NotifyCallback(NotifyFileCorrupted);
					
			///！ register Init Method at Engine!  
			engine.setNotifyInitCompleteMethod          ( (int)GetFunctionPointer(notifyInitCompleteMethod)          );
			engine.setNotifyFileNotSupported            ( (int)GetFunctionPointer(notifyFileNotSupportedMethod)      );
			engine.setNotifyDocumentLoaded              ( (int)GetFunctionPointer(notifyDocumentLoadedMethod)        );
			engine.setUpdateScreenBuffer                ( (int)GetFunctionPointer(updateScreenWithBufferMethod)      );
			engine.setNotifyStartOfDrawPage             ( (int)GetFunctionPointer(notifyStartOfDrawPageMethod)       );
			engine.setNotifyEndOfPageDraw               ( (int)GetFunctionPointer(notifyEndOfPageDrawMethod)         );
			engine.setNotifyFirstPageOfDoc              ( (int)GetFunctionPointer(notifyFirstPageOfDocMethod)        );
			engine.setNotifyLastPageOfDoc               ( (int)GetFunctionPointer(notifyLastPageOfDocMethod)         );
			engine.setNotifyPageBufferSuccess           ( (int)GetFunctionPointer(notifyPageBufferSuccessMethod)     );
			engine.setNotifyPageBufferError             ( (int)GetFunctionPointer(notifyPageBufferErrorMethod)       );
			engine.setNotifyFilePasswordProtected       ( (int)GetFunctionPointer(notifyFilePasswordProtectedMethod) );
			engine.setNotifyFileCorrupt                 ( (int)GetFunctionPointer(notifyFileCorruptedMethod)         );

			///! Notify for Application
			updateScreenFromStreamToApp        = null;
			notifyFilePasswordProtectedToApp   = null;
			
			///! state flag init
			initFlag          = false;
			loadFlag          = false;

			///! use for notify image berfore complete
			isRequestImage = false;
			
			///! document info init
			mMaxZoomParcent = DEFAULT_MAX_ZOOM_PARCENT;
			mMinZoomParcent = DEFAULT_MIN_ZOOM_PARCENT;
			mImageQueue = new ImageQueue();
			currentPageState = new ImageQueueItem();
		}
		
		///! Cleanup All Case
		public void Cleanup()
		{
			if( documentPath != null ) {
				DeleteFromStrage(documentPath);
			}
			engine.finalize();
		}
		
		public bool InitFontPath(string path)
		{
			return engine.initFont( path );
		}

		public bool SetDocumentPath(string path)
		{
			return engine.setFilePath( path );
		}

		public bool SetPassword(string password)
		{
			return engine.setPassword( password );
		}

		public bool ChangeScreenSize(int width, int height)
		{
			Boolean  returnValue = true;
			mWindowRect.width    = width;
			mWindowRect.height   = height;
			return returnValue;
		}
		
		public bool SetDocumentFile(byte[] file, string path)
		{
			bool res = false;			
			documentPath = path;
			res = WriteToStorageWithName(documentPath, file, file.Length);
			if (res == false)
			{
				return res;
			}
			res = SetDocumentPath(documentPath);
			return true;
		}

		public bool OpenDocument()
		{
			bool res = engine.openDocument();			
			return res;	
		}

		///! Start Document 
        bool StartPage()
        {
            currentPageState.page = 1;
            return SetFitPage();
        }

	    public bool CheckTimer()
	    {	
			if (mImageQueue.Count() > 0 && !isRequestImage)
			{
				isRequestImage = true;
				ImageQueueItem item = mImageQueue.Fetch();
				uint width = item.width;
				uint height = item.height;
				int page = item.page;
				int zoom = item.zoom;
				bool res = GetPageBufferOfPage(page, width, height, zoom);
				if (res != true)
				{
					isRequestImage = false;
					mImageQueue.Dequeue();
				}
			}
			return engine.checkTimer();	
	    }

        public bool OnTimer()
	    {	
			return engine.onTimer();	
	    }

		public bool ChangeZoomParcent(int zoomParcent)
		{
			if (zoomParcent >= mMaxZoomParcent)
			{
				zoomParcent = mMaxZoomParcent;
			}
			if (zoomParcent <= mMinZoomParcent) {
				zoomParcent = mMinZoomParcent;
			}
			int page = GetCurrentPage();
			Size size = GetPageSizeOfPage(page);
			double height = (size.height * (double)zoomParcent)/100.0;
			double width = (size.width * (double)zoomParcent)/100.0;
			int zoom = zoomParcent;
			return GetPageImageOfPage(page, (uint)width, (uint)height, zoom);
		}

		public int GetZoomParcent()
		{
#if DEBUG
			CustomDebug.ShowDebugMessage("GetZoomParcent");
#endif
			return currentPageState.zoom;
		}

        public bool MovePage(int page)
	    {
#if DEBUG
			CustomDebug.ShowDebugMessage("MovePage");
#endif
			if (page > GetTotalPage())
			{
				///! if moved page is bigger than max page, fail
				return false;
			}
			else if (page < 1)
			{
				///! if moved page is smaller than 1, fail
				return false;
			}
			int zoomParcent = currentPageState.zoom;
			Rect window = mWindowRect;
			uint width = CalculateWidthFromZoom(page, window, zoomParcent);
			uint height = CalculateHeightFromZoom(page, window, zoomParcent);

			int zoom = zoomParcent;
			return GetPageImageOfPage(page, width, height, zoom);
	    }

        public bool NextPage()
	    {
#if DEBUG
			CustomDebug.ShowDebugMessage("NextPage");
#endif
			if (currentPageState.page >= GetTotalPage())
			{
				///! if page is max, don't process.
				return false;
			}
			int page = currentPageState.page + 1;
			int zoomParcent = currentPageState.zoom;
			Rect window = mWindowRect;
			uint width = CalculateWidthFromZoom(page, window, zoomParcent);
			uint height = CalculateHeightFromZoom(page, window, zoomParcent);
			int zoom = zoomParcent;
			return GetPageImageOfPage(page, width, height, zoom);
	    }

        public bool PrevPage()
	    {
#if DEBUG
			CustomDebug.ShowDebugMessage("PrevPage");
#endif
			if (currentPageState.page <= 1)
			{
				///! if page is min, don't process.
				return false;
			}
			int page = currentPageState.page - 1;
			int zoomParcent = currentPageState.zoom;
			Rect window = mWindowRect;
			uint width = CalculateWidthFromZoom(page, window, zoomParcent);
			uint height = CalculateHeightFromZoom(page, window, zoomParcent);
			int zoom = zoomParcent;
			return GetPageImageOfPage(page, width, height, zoom);
	    }

		public bool InitFlag
		{
			get { return initFlag; }
		}

		public bool LoadFlag
		{
			get { return loadFlag; }
		}

		public int GetCurrentPage()
		{
#if DEBUG
			CustomDebug.ShowDebugMessage("GetCurrentPage");
#endif
            return currentPageState.page;
		}

		public int GetTotalPage()
		{
#if DEBUG
			CustomDebug.ShowDebugMessage("GetTotalPage");
#endif
			return engine.getTotalPage();
		}

	    public bool SetFitPage()
	    {
#if DEBUG
			CustomDebug.ShowDebugMessage("SetFitPage");
#endif
			int page = GetCurrentPage();
			Rect window = mWindowRect;
			ImageQueueItem imageItem = GetImageItemOfFitPage(page, window);
			if (imageItem == null) return false;
			return GetPageImageOfPage(page, imageItem.width, imageItem.height, imageItem.zoom);
	    }

	    public bool SetFitHeight()
	    {
#if DEBUG
			CustomDebug.ShowDebugMessage("SetFitHeight");
#endif
			int page = GetCurrentPage();
			Rect window = mWindowRect;
			ImageQueueItem imageItem = GetImageItemOfFitHeight(page, window);
			if (imageItem == null) return false;
			return GetPageImageOfPage(page, imageItem.width, imageItem.height, imageItem.zoom);
	    }

	    public bool SetFitWidth()
	    {
#if DEBUG
			CustomDebug.ShowDebugMessage("SetFitWidth");
#endif
			int page = GetCurrentPage();
			Rect window = mWindowRect;
			ImageQueueItem imageItem = GetImageItemOfFitWidth(page, window);
			if (imageItem == null) return false;
			return GetPageImageOfPage(page, imageItem.width, imageItem.height, imageItem.zoom);
	    }
		
		///! CHECK USED NOT TEXT FILE
		///! To STORAGE WITH BYTES
		bool WriteToStorageWithName(string fileName, byte[] data, int length)
		{
			bool   result  = false;
			if (Config.USE_MEMFILE) {
				IntPtr unManagedData = Marshal.AllocHGlobal(length);
				Marshal.Copy(data, 0, unManagedData, length);
				result = engine.writeToStorageWithName(fileName,unManagedData.ToInt32(),length);
				Marshal.FreeHGlobal(unManagedData);
			}
			return result;
		}

		///! Delete MemFile
		public void DeleteFromStrage(string fileName)
		{
			if (Config.USE_MEMFILE) {
				engine.deleteFromStorageWithName(fileName);
			}
		}

		public int GetWidth()
		{
#if DEBUG
			CustomDebug.ShowDebugMessage("GetWidth");
#endif
			return (int)currentPageState.width;
		}

		public int GetHeight()
		{
#if DEBUG
			CustomDebug.ShowDebugMessage("GetHeight");
#endif
			return (int)currentPageState.height;
		}

		public bool GetPageImageOfPage(int page, uint width, uint height, int zoom)
		{
			ImageQueueItem item = new ImageQueueItem();
			item.page = page;
			if (zoom > mMaxZoomParcent)
			{
				item.zoom = mMaxZoomParcent;
				item.width = (uint)(((long)width*mMaxZoomParcent)/zoom);
				item.height = (uint)(((long)height*mMaxZoomParcent)/zoom);
			}
			else {
				item.width = width;
				item.height = height;
				item.zoom = zoom;
			}
			mImageQueue.Enqueue(item);
			return true;
		}

		///! Get Function Pointer
		IntPtr GetFunctionPointer(NotifyCallback method)
		{
			if (method == null)
			{
				return (IntPtr)0;
			}
			IntPtr ptr  = Marshal.GetFunctionPointerForDelegate(method);
			return ptr;
		}

		IntPtr GetFunctionPointer(ScreenBuffer method)
		{
			if (method == null)
			{
				return (IntPtr)0;
			}
			IntPtr ptr  = Marshal.GetFunctionPointerForDelegate(method);
			return ptr;
		}

		IntPtr GetFunctionPointer(NotifyParamCallback method)
		{
			if (method == null)
			{
				return (IntPtr)0;
			}
			IntPtr ptr = Marshal.GetFunctionPointerForDelegate(method);
			return ptr;
		}

		bool GetPageBufferOfPage(int page, uint width, uint height, int zoom)
		{
			return engine.getPageBufferOfPage(page, (int)width, (int)height, zoom);
		}

		void setCurrentState(int page, uint width, uint height, int zoom)
		{
#if DEBUG
			CustomDebug.ShowDebugMessage("setCurrentState");
#endif
			currentPageState.page = page;
			currentPageState.width = width;
			currentPageState.height = height;
			currentPageState.zoom = zoom;
		}

		Size GetPageSizeOfPage(int page)
		{
#if DEBUG
			CustomDebug.ShowDebugMessage("GetPageSizeOfPage");
#endif
			Size size = new Size(0,0);
			if (loadFlag == false)
			{
				return size;
			}
			size.width = engine.getScaledWidth();
			size.height = engine.getScaledHeight();
			return size;
		}

		ImageQueueItem GetImageItemOfFitHeight(int page, Rect window)
		{
#if DEBUG
			CustomDebug.ShowDebugMessage("GetImageItemOfFitHeight");
#endif
			if (loadFlag == false)
			{
				return null;
			}
			ImageQueueItem item = new ImageQueueItem();
			Size oldSize = GetPageSizeOfPage(page);
			Size newSize = TransformPageSizeToWindowHeight(oldSize, window);
			item.width = (uint)newSize.width;
			item.height = (uint)newSize.height;
			item.zoom = (int)(newSize.width*100.0/oldSize.width);
			return item;
		}

		ImageQueueItem GetImageItemOfFitWidth(int page, Rect window)
		{
#if DEBUG
			CustomDebug.ShowDebugMessage("GetImageItemOfFitWidth");
#endif
			if (loadFlag == false)
			{
				return null;
			}
			ImageQueueItem item = new ImageQueueItem();
			Size oldSize = GetPageSizeOfPage(page);
			Size newSize = TransformPageSizeToWindowWidth(oldSize, window);
			item.width = (uint)newSize.width;
			item.height = (uint)newSize.height;
			item.zoom = (int)(newSize.width*100.0/oldSize.width);
			return item;
		}

		ImageQueueItem GetImageItemOfFitPage(int page, Rect window)
		{
#if DEBUG
			CustomDebug.ShowDebugMessage("GetImageItemOfFitPage");
#endif
			if (loadFlag == false)
			{
				return null;
			}
			ImageQueueItem item = new ImageQueueItem();
			Size oldSize = GetPageSizeOfPage(page);
			Size newSize = TransformPageSizeToWindowSize(oldSize, window);
			item.width = (uint)newSize.width;
			item.height = (uint)newSize.height;
			item.zoom = (int)(newSize.width*100.0/oldSize.width);
			return item;
		}

		Size TransformPageSizeToWindowSize(Size size, Rect window)
		{
#if DEBUG
			CustomDebug.ShowDebugMessage("TransformPageSizeToWindowSize");
#endif
			Size newSize = new Size(0,0);
			if ((size.IsEmpty == true) || (window.IsEmpty == true))
			{
				return newSize;
			}
			double height_weight = size.width/window.width;
			double width_weight = size.height/window.height;
			if (width_weight > height_weight)
			{
				newSize = TransformPageSizeToWindowHeight(size, window);
			}
			else {
				newSize = TransformPageSizeToWindowWidth(size, window);
			}
			return newSize;
		}
		
		Size TransformPageSizeToWindowWidth(Size size, Rect window)
		{
#if DEBUG
			CustomDebug.ShowDebugMessage("TransformPageSizeToWindowWidth");
#endif
			Size newSize = new Size(0,0);
			if ((size.IsEmpty == true) || (window.IsEmpty == true))
			{
				return newSize;
			}
			double weight = size.height/size.width;
			newSize.width = window.width;
			newSize.height = window.width * weight;
			return newSize;
		}

		Size TransformPageSizeToWindowHeight(Size size, Rect window)
		{
#if DEBUG
			CustomDebug.ShowDebugMessage("TransformPageSizeToWindowHeight");
#endif
			Size newSize = new Size(0,0);
			if ((size.IsEmpty == true) || (window.IsEmpty == true))
			{
				return newSize;
			}
			double weight = size.height/size.width;
			newSize.height = window.height;
			newSize.width = window.height / weight;
			return newSize;
		}


		uint CalculateWidthFromZoom(int page, Rect window, int zoom)
		{
#if DEBUG
			CustomDebug.ShowDebugMessage("CalculateWidthFromZoom");
#endif
			ImageQueueItem itemOfPage = GetImageItemOfFitPage(page, window);
			uint width = (uint)(((long)itemOfPage.width * zoom)/itemOfPage.zoom);
			return width;
		}

		uint CalculateHeightFromZoom(int page, Rect window, int zoom)
		{
#if DEBUG
			CustomDebug.ShowDebugMessage("CalculateWidthFromZoom");
#endif
			ImageQueueItem itemOfPage = GetImageItemOfFitPage(page, window);
			uint height = (uint)(((long)itemOfPage.height * zoom)/itemOfPage.zoom);
			return height;
		}


		///! CallBack Function
		void NotifyInitComplete()
		{
			CustomDebug.ShowDebugMessage("Initialize complete");
			initFlag = true;
		}

		void NotifyFileNotSupported()
		{
#if DEBUG
			CustomDebug.ShowDebugMessage("not supported file");
#endif
		    Notify.ShowDialog("not supported file");
		}

        void NotifyFileCorrupted()
        {
#if DEBUG
			CustomDebug.ShowDebugMessage("file corrupted");
#endif
		    Notify.ShowDialog("file corrupted");
        }

		void NotifyDocumentLoaded()
		{
			CustomDebug.ShowDebugMessage("document loaded complete");
			loadFlag = true;
			StartPage();
		}

		void NotifyStartOfDrawPage()
		{
			CustomDebug.ShowDebugMessage("start draw page");
		}

		void NotifyEndOfPageDraw()
		{
			CustomDebug.ShowDebugMessage("end draw page");
		}

		void NotifyFirstPageOfDoc()
		{
			CustomDebug.ShowDebugMessage("move first page");
		}

		void NotifyLastPageOfDoc()
		{
			CustomDebug.ShowDebugMessage("move last page");
		}	

        void NotifyPageBufferSuccess(IntPtr bufferPointer)
        {
			CustomDebug.ShowDebugMessage("page buffer success");
			if (loadFlag == false)
			{
				///! before file loaded, imageQueue does not care !
				return ;
			}
			ImageQueueItem item = mImageQueue.Dequeue();
			setCurrentState(item.page, item.width, item.height, item.zoom);
			///! complete changed Page
			isRequestImage = false;


			int tmpWidth = (int)item.width;
			int tmpHeight = (int)item.height;
			int tmpZoom = item.zoom;
			int bufferLength = tmpWidth*tmpHeight*4; // RGB is 3, we need RGBA = 4
			
			int tmpBufferPointer = bufferPointer.ToInt32();
			IntPtr screenBuffer = (IntPtr)engine.renderImageToBuffer(tmpBufferPointer, tmpWidth, tmpHeight);
			RenderScreen( screenBuffer, tmpWidth, tmpHeight, bufferLength);
        }

		void NotifyPageBufferError()
        {
			CustomDebug.ShowDebugMessage("page buffer error");
			mImageQueue.Dequeue();
			isRequestImage = false;
        }

		void NotifyFilePasswordProtected()
		{
			CustomDebug.ShowDebugMessage("password protected");
			if (notifyFilePasswordProtectedToApp != null) {
				notifyFilePasswordProtectedToApp();
			}
		}

		void UpdateScreenBuffer(IntPtr bufferPointer, int width, int height, int bufferLength)
		{
			CustomDebug.ShowDebugMessage("update screen buffer");
		}

        void RenderScreen(IntPtr bufferPointer, int width, int height, int bufferLength)
        {
			try
			{
				byte[] outputStream = new byte[bufferLength];
				Marshal.Copy(bufferPointer, outputStream, 0, outputStream.Length);

				
				engine.freeImageBuffer();

#if DEBUG
				CustomDebug.ShowDebugMessage("render to Screen");
#endif
				if (updateScreenFromStreamToApp != null) {
					updateScreenFromStreamToApp(outputStream);
				}		
			}
			catch (OutOfMemoryException ex)
			{
				CustomDebug.ShowDebugMessage(ex.Message);
				engine.freeImageBuffer();

				Size oldSize = GetPageSizeOfPage(currentPageState.page);

				uint tmpWidth = (uint)(width * DEFAULT_RESIZE_RATIO);
				uint tmpHeight = (uint)(height * DEFAULT_RESIZE_RATIO);
				int tmpZoom = (int)(tmpWidth / oldSize.width * 100.0);
				GetPageImageOfPage(currentPageState.page, tmpWidth, tmpHeight, tmpZoom);
			}
        }
				
		public void SetUpdateScreenFromStreamToApp(UpdateScreenFromStream method)
		{
			updateScreenFromStreamToApp = method;
		}

		public void SetNotifyFilePasswordProtectedDelegate(NotifyFilePasswordProtectedDelegate method)
		{
			notifyFilePasswordProtectedToApp = method;
		}
	}
}
