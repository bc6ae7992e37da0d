/*
 * Declares the native functions this glue calls and implements the managed side of a document view
 * held in a DocViewerGlue block. Wrapper methods pass the embedded Access_Glue_ to the engine and
 * turn its int results into bool. They store a key code before each Access_KeyPress and track pan
 * state in EdgeFlag. Page and print buffers are allocated with malloc and released with free, and
 * those fields are zeroed so each buffer is freed once. The Access_ methods with bodies supply
 * in-memory files kept as a linked list in the static ai, memory and font helpers, timer flags,
 * and forwarding of information and screen updates to ev and ew. That forwarding goes through a
 * context pointer stored at byte 0x10 of the Access_Glue_ block.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using b;

internal unsafe partial class Module1
{
    /// <summary>
    /// EncodePointer and DecodePointer are the kernel pair used to keep the at-exit table address
    /// in encoded form; a stored value has to be decoded before use.
    /// </summary>
    [DllImport("KERNEL32.dll")]
    [SecurityCritical, SuppressUnmanagedCodeSecurity, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern void* DecodePointer(void* Ptr);

    [DllImport("KERNEL32.dll")]
    [SuppressUnmanagedCodeSecurity, SecurityCritical, ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern void* EncodePointer(void* Ptr);

    /// <summary>
    /// Declarations marked MethodImplOptions.Unmanaged without DllImport are implemented in
    /// unmanaged code within this module; the Access_ ones take the Access_Glue_ embedded in a
    /// DocViewerGlue.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Access_UpdateView(Access_Glue_* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Access_PrintStart(Access_Glue_* p0, Access_PrintInfo_* p1, int* p2, int p3, int p4);

    /// <summary>
    /// C runtime imports use the cdecl convention; the _s variants take the destination buffer size
    /// as a uint.
    /// </summary>
    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void delete(void* p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* @new(uint p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int strcpy_s(sbyte* p0, uint p1, sbyte* p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int Access_GetPageBuffer(Access_Glue_* p0, byte* p1, uint p2, uint p3, uint p4, uint p5, uint p6, uint p7);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint Access_GetPageInfo(Access_Glue_* p0, uint p1, uint* p2, uint* p3, uint p4, int p5);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int Access_GetVPos(Access_Glue_* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int Access_GetHPos(Access_Glue_* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern AccessPanReturn Access_Panning(Access_Glue_* p0, int p1, int p2, AccessPanState p3);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int Access_SetCurrentPage(Access_Glue_* p0, int p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int Access_KeyPress(Access_Glue_* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int Access_SetZoomPercent(Access_Glue_* p0, int p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int Access_GetZoomPercent(Access_Glue_* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int Access_GetCurrentPage(Access_Glue_* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int Access_GetTotalPage(Access_Glue_* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int Access_OnMainTimer(Access_Glue_* p0, int p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int Access_Start(Access_Glue_* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int Access_GetScaledHeight(Access_Glue_* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int Access_GetScaledWidth(Access_Glue_* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int Access_SetPassword(Access_Glue_* p0, sbyte* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int Access_SetFileName(Access_Glue_* p0, sbyte* p1, sbyte* p2);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int tolower(int p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* strrchr(sbyte* p0, int p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int Access_SetDisplayMode(Access_Glue_* p0, int p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Access_SetScreenMode(Access_Glue_* p0, int p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int Access_SetNormalScreen(Access_Glue_* p0, int p1, int p2, int p3, int p4);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int Access_SetLCD(Access_Glue_* p0, int p1, int p2, int p3, int p4);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int Access_SetBitPerPixel(Access_Glue_* p0, int p1, AccessColorType_ p2);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void free(void* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int Access_ShutDown(Access_Glue_* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Access_SetUserProgressBar(Access_Glue_* p0, int p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int Access_InitContext(Access_Glue_* p0, void* p1, int p2, int p3);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* malloc(uint p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int FT_Get_Kerning(FT_FaceRec_* p0, uint p1, uint p2, uint p3, FT_Vector_* p4);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int FT_Render_Glyph(FT_GlyphSlotRec_* p0, FT_Render_Mode_ p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int FT_Load_Glyph(FT_FaceRec_* p0, uint p1, int p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int FT_Set_Pixel_Sizes(FT_FaceRec_* p0, uint p1, uint p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint FT_Get_Char_Index(FT_FaceRec_* p0, uint p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int FT_Done_FreeType(FT_LibraryRec_* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int FT_Done_Face(FT_FaceRec_* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int FT_New_Face(FT_LibraryRec_* p0, sbyte* p1, int p2, FT_FaceRec_** p3);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int FT_Init_FreeType(FT_LibraryRec_** p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* realloc(void* p0, uint p1);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int strcat_s(sbyte* p0, uint p1, sbyte* p2);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int strncpy_s(sbyte* p0, uint p1, sbyte* p2, uint p3);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int clock();

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern long _time64(long* p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int _localtime64_s(tm* p0, long* p1);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int wcstombs_s(uint* p0, sbyte* p1, uint p2, char* p3, uint p4);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* setlocale(int p0, sbyte* p1);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* _getFiberPtrId();

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _amsg_exit(int p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();

    /// <summary>
    /// Sleep is declared StdCall, unlike the C runtime imports.
    /// </summary>
    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    [DllImport("", EntryPoint = "", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);
    internal static void ShutDown(DocViewerGlue* s)
    {
        // The engine is shut down before its buffers and the font library are released.
        Access_ShutDown(&s->FPView.Glue);
        Access_EndFreeTypeLib();
        void* num = (void*)s->FModuleHandle;
        if (num != null)
        {
            free(num);
        }
        // FPageData and FPrintData are zeroed after freeing, so a later RenderPage or
        // FreePrintData does not free them again.
        void* num2 = (void*)s->FPageData;
        if (num2 != null)
        {
            free(num2);
            s->FPageData = IntPtr.Zero;
        }
        void* num3 = (void*)s->FPrintData;
        if (num3 != null)
        {
            free(num3);
            s->FPrintData = IntPtr.Zero;
        }
        // Removing the in-memory file list also resets ai, so the next Access_FileOpen starts an
        // empty list.
        Access_DeleteFileMapList();
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool StartFontLibrary(DocViewerGlue* s, sbyte* FontPath)
    {
        // A null path goes to Access_StartFreeTypeLib; any other path is handed to the
        // by-font-file variant.
        if (FontPath == null)
            return Access_StartFreeTypeLib();
        return Access_StartFreeTypeLibByFontFile(FontPath);
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool InitializeScreen(DocViewerGlue* s, int nWidth, int nHeight)
    {
        Access_Glue_* ptr = &s->FPView.Glue;
        // The steps stop at the first zero result. Depth is 16 bits with RGB565, matching
        // AccessScreen_GetColorType, and both the LCD and normal-screen rectangles start at 0,0
        // with the given size. Success is decided only by Access_SetDisplayMode returning
        // non-zero.
        if (Access_SetBitPerPixel(ptr, 0x10, AccessColorType_._AccessRGB565) == 0)
        {
            return false;
        }
        if (Access_SetLCD(ptr, 0, 0, nWidth, nHeight) == 0)
        {
            return false;
        }
        if (Access_SetNormalScreen(ptr, 0, 0, nWidth, nHeight) == 0)
        {
            return false;
        }
        Access_SetScreenMode(ptr, 1);
        int num = (Access_SetDisplayMode(ptr, 0) != 0) ? 1 : 0;
        return (1 == num);
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ResizeScreen(DocViewerGlue* s, int nWidth, int nHeight)
    {
        Access_Glue_* ptr = &s->FPView.Glue;
        // Same sequence as InitializeScreen, except the pixel format is not set again.
        if (Access_SetLCD(ptr, 0, 0, nWidth, nHeight) == 0)
        {
            return false;
        }
        if (Access_SetNormalScreen(ptr, 0, 0, nWidth, nHeight) == 0)
        {
            return false;
        }
        Access_SetScreenMode(ptr, 1);
        int num = (Access_SetDisplayMode(ptr, 0) != 0) ? 1 : 0;
        return (1 == num);
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool SetFileName(DocViewerGlue* s, sbyte* FilePath)
    {
        if (FilePath == null)
        {
            return false;
        }
        sbyte* str = FilePath;
        // Walks to the terminator to get the length; more than 0x103 (259) characters is rejected,
        // so the name plus its terminator fits the 0x104-byte (260) FileName buffer. Example: 259
        // characters need 260 bytes and pass, but 260 characters fail.
        while (0 != str[0])
        {
            str++;
        }
        if (((uint)((int)(str - FilePath))) > 0x103)
        {
            return false;
        }
        strcpy_s(s->FileName, 0x104, FilePath);
        // strrchr finds the last 0x2e, the ASCII period, so for report.v2.PDF the extension is
        // PDF, copied lower-cased as pdf into Ext.
        sbyte* dot = strrchr(FilePath, 0x2e);
        sbyte* ptr2 = (dot != null) ? dot + 1 : null;
        // With no period, or with a period as the last character, Ext keeps whatever it held
        // before this call.
        if ((ptr2 != null) && (ptr2[0] != 0))
        {
            int num = 0;
            sbyte* ptr3 = ptr2;
            while (0 != ptr3[0])
            {
                s->Ext[num] = (sbyte)tolower(ptr3[0]);
                num++;
                ptr3++;
            }
            s->Ext[num] = 0;
        }
        // Any non-zero engine result counts as success.
        int num2 = (Access_SetFileName(&s->FPView.Glue, s->FileName, s->Ext) != 0) ? 1 : 0;
        return (1 == num2);
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool SetPassword(DocViewerGlue* s, sbyte* password)
    {
        int num = (Access_SetPassword(&s->FPView.Glue, password) != 0) ? 1 : 0;
        return (1 == num);
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool SetTempFilePath(DocViewerGlue* s, sbyte* FilePath)
    {
        if (FilePath == null)
        {
            return false;
        }
        // Same 259-character limit as SetFileName, applied to the 260-byte TempPath buffer.
        sbyte* str = FilePath;
        while (0 != str[0])
        {
            str++;
        }
        if (((uint)((int)(str - FilePath))) > 0x103)
        {
            return false;
        }
        DocViewerGlue* tempPath = (DocViewerGlue*)s->TempPath;
        strcpy_s((sbyte*)tempPath, 260, FilePath);
        if (((int)tempPath) != 0)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Always returns null; AccessPrint passes this result to fv.
    /// </summary>
    internal static sbyte* GetDevMode(DocViewerGlue* s)
    {
        return null;
    }
    internal static int GetHeight(DocViewerGlue* s)
    {
        // GetHeight and GetWidth read stored fields, while the scaled sizes are queried from the
        // engine on each call.
        return s->FHeight;
    }
    internal static int GetWidth(DocViewerGlue* s)
    {
        return s->FWidth;
    }
    internal static int GetScaledWidth(DocViewerGlue* s)
    {
        return Access_GetScaledWidth(&s->FPView.Glue);
    }
    internal static int GetScaledHeight(DocViewerGlue* s)
    {
        return Access_GetScaledHeight(&s->FPView.Glue);
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool Start(DocViewerGlue* s)
    {
        int num = (Access_Start(&s->FPView.Glue) != 0) ? 1 : 0;
        return 1 == num;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsTimerActive(DocViewerGlue* s)
    {
        // Scans seven int status slots four bytes apart, beginning at OperationStatus, and reports
        // true at the first one equal to 1; any other value counts as idle.
        DocViewerGlue* ptr = s;
        for (int i = 0; i < 7; i++)
        {
            if (ptr->OperationStatus == 1)
            {
                return true;
            }
            ptr = (DocViewerGlue*)(((byte*)ptr) + 4);
        }
        return false;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool OnTimer(DocViewerGlue* s)
    {
        int num = 0;
        DocViewerGlue* ptr2 = s;
        // Services only the first active slot per call, passing its index to Access_OnMainTimer.
        // With slots 2 and 5 active, this call handles 2 and returns true, and slot 5 is not
        // reached while slot 2 stays 1.
        while (num < 7)
        {
            if (ptr2->OperationStatus == 1)
            {
                Access_OnMainTimer(&s->FPView.Glue, num);
                return true;
            }
            num++;
            ptr2 = (DocViewerGlue*)(((byte*)ptr2) + 4);
        }
        return false;
    }
    internal static int GetTotalPage(DocViewerGlue* s)
    {
        return Access_GetTotalPage(&s->FPView.Glue);
    }
    internal static int GetCurrentPage(DocViewerGlue* s)
    {
        return Access_GetCurrentPage(&s->FPView.Glue);
    }
    internal static int GetZoomPercent(DocViewerGlue* s)
    {
        return Access_GetZoomPercent(&s->FPView.Glue);
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool SetZoomPercent(DocViewerGlue* s, int zoomParcent)
    {
        // Unlike the key methods, any non-zero engine result counts as success here.
        return (Access_SetZoomPercent(&s->FPView.Glue, zoomParcent) != 0);
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool PressForwardKey(DocViewerGlue* s)
    {
        // The key code is stored in the glue block before Access_KeyPress, and only a result of
        // exactly 1 counts as success; for example, a result of 2 gives false.
        s->FKeyType = 0x1000b;
        return ((1 == Access_KeyPress(&s->FPView.Glue)) ? true : false);
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool PressBackwardKey(DocViewerGlue* s)
    {
        s->FKeyType = 0x1000a;
        return (1 == Access_KeyPress(&s->FPView.Glue));
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool SetCurrentPage(DocViewerGlue* s, int iPageNo)
    {
        int num = (Access_SetCurrentPage(&s->FPView.Glue, iPageNo) == 0) ? 0 : 1;
        return (0 != num);
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool PressSelectKey(DocViewerGlue* s)
    {
        // Select and page keys also set FModified to 1 and clear FPrint along with the key code,
        // which the forward and backward keys do not.
        s->FModified = 1;
        s->FKeyType = 0x1000c;
        s->FPrint = 0;
        return ((1 == Access_KeyPress(&s->FPView.Glue)) ? true : false);
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool PressPageForwardKey(DocViewerGlue* s)
    {
        s->FModified = 1;
        s->FKeyType = 0x10013;
        s->FPrint = 0;
        return ((1 == Access_KeyPress(&s->FPView.Glue)) ? true : false);
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool PressPageBackwardKey(DocViewerGlue* s)
    {
        s->FModified = 1;
        s->FKeyType = 0x10012;
        s->FPrint = 0;
        return ((1 == Access_KeyPress(&s->FPView.Glue)) ? true : false);
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool WriteFile(DocViewerGlue* s, sbyte* filename, sbyte* buffer, int length)
    {
        // Writes go through the in-memory file layer with flag 2; a handle of -1 returns false at
        // once.
        int num = Access_FileOpen(filename, 2);
        if (num == -1)
        {
            return false;
        }
        int num2 = Access_FileWrite(num, buffer, length);
        // The handle is closed whether or not the write completed, and success needs the written
        // count to equal length exactly.
        Access_FileClose(num);
        return (num2 == length);
    }
    internal static void DeleteFile(DocViewerGlue* s, sbyte* filename)
    {
        // The result of Access_FileDelete, which is -1 for an unknown name, is discarded.
        Access_FileDelete(filename);
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool Pan(DocViewerGlue* s, int dx, int dy)
    {
        // Moves are passed on only while EdgeFlag is 1 or 2; BeginPan sets 1 and EndPan sets 0.
        // Otherwise nothing is sent and the result is false.
        int num = s->EdgeFlag;
        switch (num)
        {
            case 1:
            case 2:
                Access_Panning(&s->FPView.Glue, dx, dy, AccessPanState.AccessPanMove);
                return true;
        }
        return false;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BeginPan(DocViewerGlue* s)
    {
        // Sends the start with zero offsets and always returns true.
        Access_Panning(&s->FPView.Glue, 0, 0, AccessPanState.AccessPanStart);
        s->EdgeFlag = 1;
        s->EdgeFlagReason = 1;
        return true;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool EndPan(DocViewerGlue* s, int dx, int dy)
    {
        // The final dx and dy are applied as a move only when EdgeFlag is 2; with EdgeFlag 1 they
        // are dropped. Clearing EdgeFlag afterwards makes later Pan calls return false until the
        // next BeginPan.
        if (s->EdgeFlag == 2)
        {
            Access_Panning(&s->FPView.Glue, dx, dy, AccessPanState.AccessPanMove);
        }
        Access_Panning(&s->FPView.Glue, 0, 0, AccessPanState.AccessPanEnd);
        s->EdgeFlag = 0;
        return true;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool PressRightKey(DocViewerGlue* s)
    {
        bool flag = false;
        // The arrow keys do nothing and return false while FTailPage is 0 or negative; SetTailPage
        // sets that value.
        int num = s->FTailPage;
        if (num > 0)
        {
            s->FModified = 1;
            s->FKeyType = 0x10004;
            s->FPrint = 0;
            flag = 1 == Access_KeyPress(&s->FPView.Glue);
        }
        return flag;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool PressLeftKey(DocViewerGlue* s)
    {
        bool flag = false;
        int num = s->FTailPage;
        if (num > 0)
        {
            s->FModified = 1;
            s->FKeyType = 0x10003;
            s->FPrint = 0;
            flag = 1 == Access_KeyPress(&s->FPView.Glue);
        }
        return flag;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool PressUpKey(DocViewerGlue* s)
    {
        bool flag = false;
        int num = s->FTailPage;
        if (num > 0)
        {
            s->FModified = 1;
            s->FKeyType = 0x10005;
            s->FPrint = 0;
            flag = 1 == Access_KeyPress(&s->FPView.Glue);
        }
        return flag;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool PressDownKey(DocViewerGlue* s)
    {
        bool flag = false;
        int num = s->FTailPage;
        if (num > 0)
        {
            s->FModified = 1;
            s->FKeyType = 0x10006;
            s->FPrint = 0;
            flag = 1 == Access_KeyPress(&s->FPView.Glue);
        }
        return flag;
    }
    internal static void SetTailPage(DocViewerGlue* s, int value)
    {
        s->FTailPage = value;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool GetPageInfo(DocViewerGlue* s, int page, uint* width, uint* height)
    {
        // Page dimensions come back through width and height; 100 and 0 are fixed engine
        // arguments, and any non-zero result means success.
        byte num = (Access_GetPageInfo(&s->FPView.Glue, (uint)page, width, height, 100, 0) == 0) ? ((byte)0) : ((byte)1);
        return (0 != num);
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool RenderPage(DocViewerGlue* s, int page, uint width, uint height, int zoom)
    {
        byte* numPtr;
        // The previous page buffer is released first, so only one rendered page is held at a time;
        // if a later step fails, FPageData stays zero.
        void* num = (void*)s->FPageData;
        if (num != null)
        {
            free(num);
            s->FPageData = IntPtr.Zero;
        }
        // Shift binds looser than +, so the size is ((width + 1) >> 1) * height * 4, which is two
        // bytes per pixel with the width rounded up to even. Width 101 and height 50 give 51 * 50
        // * 4 = 10200 bytes.
        if ((numPtr = (byte*)malloc((width + 1 >> 1) * height * 4)) == null)
        {
            return false;
        }
        // On engine failure the new buffer is freed and false is returned; on success its
        // ownership passes to FPageData, which is released by the next RenderPage or by ShutDown.
        if (Access_GetPageBuffer(&s->FPView.Glue, numPtr, (uint)page, 0, 0, width, height, (uint)zoom) == 0)
        {
            free(numPtr);
            return false;
        }
        s->FPageData = (IntPtr)((void*)numPtr);
        return true;
    }
    /// <summary>
    /// Freeing and zeroing together make a repeated call do nothing.
    /// </summary>
    internal static void FreePrintData(DocViewerGlue* s)
    {
        void* num = (void*)s->FPrintData;
        if (num != null)
        {
            free(num);
            s->FPrintData = IntPtr.Zero;
        }
    }
    /// <summary>
    /// Empty body: the value passed in is discarded.
    /// </summary>
    internal static void AccessDebug_Assert(int Value)
    {
    }
    internal static MEMFILE* CreateMemoryFile()
    {
        // Allocates a 16-byte header and a 0x1004-byte (4100) first chunk whose _Next is cleared.
        // The ints at offsets 8 and 12 of the header are zeroed, and head and tail both point to
        // the chunk. If the chunk allocation fails, the header is freed and null is returned.
        MEMFILE* memFile = (MEMFILE*)malloc(0x10u);
        if (memFile != null)
        {
            _MEMCHUNK* chunk = (_MEMCHUNK*)malloc(0x1004u);
            if (chunk != null)
            {
                chunk->_Next = IntPtr.Zero;
            }
            memFile->_Head = (IntPtr)((void*)chunk);
            if (chunk != null)
            {
                *(int*)(((byte*)memFile) + 8) = 0;
                *(int*)(((byte*)memFile) + 12) = 0;
                memFile->_Tail = (IntPtr)((void*)chunk);
                return memFile;
            }
            free((void*)memFile);
        }
        return null;
    }
    internal static int DeleteFileMapList(MEMFILEMAPLIST* list)
    {
        // Returns -1 when the list has no entries; otherwise it calls fp on each entry in order,
        // frees the list block and returns 0.
        AccessDebug_Assert((list != null) ? 1 : 0);
        _MEMFILEMAP* first = (_MEMFILEMAP*)list->_Head;
        if (first == null)
        {
            return -1;
        }
        _MEMFILEMAP* Head = first;
        do
        {
            fp(Head);
            Head = (_MEMFILEMAP*)Head->_Next;
        }
        while (Head != null);
        free(list);
        return 0;
    }
    internal static int AddFileMap(MEMFILEMAPLIST* list, sbyte* filename, MEMFILE* f_handle)
    {
        // Each entry is 0x40c (1036) bytes. The name is copied to offset 4 with a 0x400-byte
        // limit, _Head takes the MEMFILE, and the ints at 0x404 and 0x408 are zeroed. Returns -1
        // only when the allocation fails.
        _MEMFILEMAP* newMap = (_MEMFILEMAP*)malloc(0x40cu);
        if (newMap == null)
        {
            return -1;
        }
        strcpy_s((sbyte*)(((byte*)newMap) + 4), 0x400, filename);
        newMap->_Head = (IntPtr)((void*)f_handle);
        *(int*)(((byte*)newMap) + 0x404) = 0;
        *(int*)(((byte*)newMap) + 0x408) = 0;
        // An empty list takes the entry as its head. Otherwise the walk follows _Next to the last
        // entry, links the new one after it, and stores the old last entry's address at offset
        // 0x408 of the new one.
        _MEMFILEMAP* Head = (_MEMFILEMAP*)list->_Head;
        if (Head == null)
        {
            list->_Head = (IntPtr)((void*)newMap);
            return 0;
        }
        _MEMFILEMAP* next = (_MEMFILEMAP*)Head->_Next;
        if (next != null)
        {
            do
            {
                Head = next;
                next = (_MEMFILEMAP*)Head->_Next;
            }
            while (next != null);
        }
        Head->_Next = (IntPtr)((void*)newMap);
        *(int*)(((byte*)newMap) + 0x408) = (int)((void*)Head);
        return 0;
    }
    internal static _MEMFILEMAP* FindFileMap(MEMFILEMAPLIST* list, sbyte* filename)
    {
        if ((list == null) || (filename == null))
        {
            return null;
        }
        _MEMFILEMAP* Head = (_MEMFILEMAP*)list->_Head;
        _MEMFILEMAP* found = null;
        // Every entry is compared byte by byte up to the terminator and the scan never stops
        // early, so when a name appears twice the entry later in list order is returned.
        while (Head != null)
        {
            sbyte* name = (sbyte*)(((byte*)Head) + 4);
            int i = 0;
            while (filename[i] == name[i] && filename[i] != 0)
            {
                i++;
            }
            if (filename[i] == name[i])
            {
                found = Head;
            }
            Head = (_MEMFILEMAP*)Head->_Next;
        }
        return found;
    }
    internal static int Access_FileOpen(sbyte* FileName, int Flag)
    {
        // The list is created on the first open as a 4-byte block with an empty head.
        if (ai == null)
        {
            MEMFILEMAPLIST* list = (MEMFILEMAPLIST*)malloc(4);
            if (list != null)
            {
                list->_Head = IntPtr.Zero;
            }
            ai = list;
        }
        _MEMFILEMAP* source = FindFileMap(ai, FileName);
        // An existing name reuses its MEMFILE, so reopening reaches the same data; a new name gets
        // a fresh MEMFILE registered under it. The returned handle is the MEMFILE address cast to
        // int.
        MEMFILE* value = (source == null) ? CreateMemoryFile() : ((MEMFILE*)(source->_Head));
        if (source == null)
        {
            AddFileMap(ai, FileName, value);
        }
        return (int)value;
    }
    internal static int Access_FileRead(int FileHandle, void* OutBuffer, uint Length, uint* ReadLength)
    {
        // The count from fo is both stored through ReadLength and returned.
        int num = fo(FileHandle, (byte*)OutBuffer, (int)Length);
        *((int*)ReadLength) = num;
        return num;
    }
    internal static int Access_FileWrite(int FileHandle, void* InBuffer, int Length)
    {
        return fn(FileHandle, (byte*)InBuffer, Length);
    }
    internal static int Access_FileDelete(sbyte* FileName)
    {
        MEMFILEMAPLIST* list = ai;
        _MEMFILEMAP* found = FindFileMap(ai, FileName);
        if (found == null)
        {
            return -1;
        }
        // When the entry is the list head, the head moves to its successor before fp runs; an
        // unknown name returns -1.
        if ((_MEMFILEMAP*)list->_Head == found)
        {
            list->_Head = found->_Next;
        }
        fp(found);
        return 0;
    }
    internal static void Access_DeleteFileMapList()
    {
        if (ai != null)
        {
            DeleteFileMapList(ai);
            ai = null;
        }
    }
    /// <summary>
    /// The script-font peers report no script characters and zero width, and the glyph peer draws
    /// nothing.
    /// </summary>
    internal static int Access_FontIsScriptCharPeer(ushort ch)
    {
        return 0;
    }
    internal static void Access_FontGetScriptGlyphPeer(int in_font, ushort* wChar, int in_str_len, int in_w, int in_h, int in_width, int in_height, void* in_pixels, int in_line_stride, int* out_bitmap_height, [MarshalAs(UnmanagedType.U1)] bool rtol)
    {
    }
    internal static int Access_FontGetScriptStringWidthPeer(int in_font, ushort* wChar, int in_str_len, int in_w, int in_h)
    {
        return 0;
    }
    /// <summary>
    /// Types 0, 1 and 2 each write one fixed UTF-16 code unit and return 1; any other type leaves
    /// the buffer untouched and returns 0.
    /// </summary>
    internal static int Access_FontGetEmphasisPeer(int in_font, int in_type, ushort* wEmphasisChar)
    {
        switch (in_type)
        {
            case 0:
                wEmphasisChar[0] = 0xff0e;
                return 1;

            case 1:
                wEmphasisChar[0] = 0xff40;
                return 1;

            case 2:
                wEmphasisChar[0] = 0x3002;
                return 1;
        }
        return 0;
    }
    /// <summary>
    /// Writes one fixed code unit and always returns 1.
    /// </summary>
    internal static int Access_FontGetDefaultBulletCharPeer(ushort* wBulletChar)
    {
        wBulletChar[0] = 0x30fb;
        return 1;
    }
    /// <summary>
    /// The memory hooks forward straight to malloc, free and realloc.
    /// </summary>
    internal static void* Access_MemoryAlloc(int in_size)
    {
        return malloc((uint)in_size);
    }
    internal static void Access_MemoryFree(void* in_ptr)
    {
        free(in_ptr);
    }
    internal static void* Access_MemoryRealloc(void* in_ptr, int in_size)
    {
        return realloc(in_ptr, (uint)in_size);
    }
    internal static void Access_Information(Access_Glue_* pGlue, AccessInformation_ eventType, void* pParam)
    {
        // The DocViewerGlue pointer is read from byte offset 0x10 of the Access_Glue_ block; when
        // it is null the event is dropped.
        DocViewerGlue* pGlueContext = *((DocViewerGlue**)(((byte*)pGlue) + 0x10));
        if (pGlueContext != null)
        {
            ev(pGlueContext, eventType, pParam);
        }
    }
    internal static void AccessPrint(Access_Glue_* pGlue, byte* pJpegBuffer, uint nSize)
    {
        // The same offset is read without a null check, but GetDevMode ignores its argument, so fv
        // always receives a null device mode.
        sbyte* devMode = GetDevMode(*((DocViewerGlue**)(((byte*)pGlue) + 0x10)));
        fv(pGlue, pJpegBuffer, nSize, devMode);
    }
    /// <summary>
    /// Empty body; only AccessScreen_UpdateWithBuffer forwards pixels, to ew, guarded by the same
    /// null check as Access_Information.
    /// </summary>
    internal static void AccessScreen_Update(Access_Glue_* pGlue)
    {
    }
    internal static void AccessScreen_UpdateWithBuffer(Access_Glue_* pGlue, void* buffer, int width, int height)
    {
        DocViewerGlue* pGlueContext = *((DocViewerGlue**)(((byte*)pGlue) + 0x10));
        if (pGlueContext != null)
        {
            ew(pGlueContext, buffer, width, height);
        }
    }
    internal static void AccessScreen_UpdateSplash(Access_Glue_* pGlue, void* buffer, int width, int height)
    {
    }
    internal static AccessColorType_ AccessScreen_GetColorType()
    {
        // Matches the RGB565 format that InitializeScreen sets.
        return AccessColorType_._AccessRGB565;
    }
    internal static uint Access_GetTickCount()
    {
        // Dividing and multiplying by 1000 leaves the clock() count as a double before truncation;
        // a clock value of 2500 gives 2.5, then 2500.0, then 2500.
        double num = ((double)clock()) / 1000.0 * 1000.0;
        return (uint)num;
    }
    /// <summary>
    /// The context pointer at offset 16 is read as an int and 4 is added; a timer's flag sits at
    /// 0x1c + TimerID * 4 from there, so TimerID 2 uses offset 0x24. IDs above 7 return 0;
    /// otherwise the flag becomes 1 if it was 0, and the result is 1.
    /// </summary>
    internal static int Access_StartTimer(Access_Glue_* pGlue, int TimerID)
    {
        global_context_* pThis = (global_context_*)(*(int*)(((byte*)pGlue) + 16) + 4);
        if (TimerID > 7)
        {
            return 0;
        }
        if (*(int*)(((byte*)pThis) + TimerID * 4 + 0x1c) == 0)
        {
            *(int*)(((byte*)pThis) + TimerID * 4 + 0x1c) = 1;
        }
        return 1;
    }
    /// <summary>
    /// Mirror of Access_StartTimer: a flag of 1 becomes 0, IDs above 7 return 0, and any other call
    /// returns 1.
    /// </summary>
    internal static int Access_StopTimer(Access_Glue_* pGlue, int TimerID)
    {
        global_context_* pThis = (global_context_*)(*(int*)(((byte*)pGlue) + 16) + 4);
        if (TimerID > 7)
        {
            return 0;
        }
        if (*(int*)(((byte*)pThis) + TimerID * 4 + 0x1c) == 1)
        {
            *(int*)(((byte*)pThis) + TimerID * 4 + 0x1c) = 0;
        }
        return 1;
    }
}
