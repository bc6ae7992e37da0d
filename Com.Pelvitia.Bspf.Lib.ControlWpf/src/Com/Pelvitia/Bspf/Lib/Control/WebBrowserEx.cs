/*
 * Extends the WinForms WebBrowser so the host can handle requests to open a new window. When the
 * control builds its event sink, a second connection point for DWebBrowserEvents2 is attached to
 * the browser's ActiveX object. The nested EventSink turns each NewWindow2 call into the
 * NewWindow2 event. It then copies the handler's ppDisp and Cancel back into the by-ref COM
 * arguments, which is how the browser receives the target and the decision to cancel. DetachSink
 * drops that connection before the base sink is detached. The rest of the code declares COM
 * interfaces for a service provider and for the browser's travel log.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Com.Pelvitia.Bspf.Lib.Control
{
    /// <summary>
    /// WebBrowser の生成・破棄を知らせるイベント引数
    /// </summary>
    public class WebBrowserInstanceEventArgs : EventArgs
    {
        public WebBrowser Browser { get; private set; }

        public WebBrowserInstanceEventArgs(WebBrowser browser)
        {
            Browser = browser;
        }
    }

    /// <summary>
    /// 新しいウィンドウを開く要求（NewWindow2）を受け取れる WebBrowser
    /// </summary>
    public class WebBrowserEx : WebBrowser
    {
        public delegate void WebBrowserNewWindow2EventHandler(object sender, WebBrowserNewWindow2EventArgs e);

        public class WebBrowserNewWindow2EventArgs : EventArgs
        {
            /// <summary>新しいウィンドウを表示するブラウザ（その Application）</summary>
            public object ppDisp { get; set; }

            /// <summary>
            /// A handler sets this to true to stop the new window from opening. It starts with the
            /// value the browser passed in.
            /// </summary>
            public bool Cancel { get; set; }
        }

        public event WebBrowserNewWindow2EventHandler NewWindow2;

        /// <summary>
        /// The cookie for the extra event connection. It is null when no connection exists, so
        /// DetachSink does nothing on a second call.
        /// </summary>
        private AxHost.ConnectionPointCookie cookie;

        /// <summary>ブラウザのオートメーションオブジェクト</summary>
        public object Application
        {
            // The property is read by late-bound reflection on the ActiveX object. That object
            // must already exist, because GetType is called on it.
            get { return ActiveXInstance.GetType().InvokeMember("Application", BindingFlags.GetProperty, null, ActiveXInstance, null); }
        }

        public bool RegisterAsBrowser
        {
            // This property is write-only. The value is set on the ActiveX object by late-bound
            // reflection, and the ActiveX object must already exist, as for Application.
            set { ActiveXInstance.GetType().InvokeMember("RegisterAsBrowser", BindingFlags.SetProperty, null, ActiveXInstance, new object[] { value }); }
        }

        protected override void CreateSink()
        {
            // The base sink is created first, and the extra connection is then attached beside it
            // for the same ActiveX object.
            base.CreateSink();
            cookie = new AxHost.ConnectionPointCookie(ActiveXInstance, new EventSink(this), typeof(DWebBrowserEvents2));
        }

        protected override void DetachSink()
        {
            if (cookie != null)
            {
                // The connection is disconnected before the base detach runs, and the field is
                // cleared so the connection is never disconnected twice.
                cookie.Disconnect();
                cookie = null;
            }
            base.DetachSink();
        }

        private class EventSink : StandardOleMarshalObject, DWebBrowserEvents2
        {
            private readonly WebBrowserEx browser;

            public EventSink(WebBrowserEx browser)
            {
                this.browser = browser;
            }

            /// <summary>
            /// Both arguments are by reference, so a handler's changes go back to the browser. For
            /// example, a handler that sets Cancel to true returns cancel = true, and a handler
            /// that assigns ppDisp hands the browser that object as the target.
            /// </summary>
            public void NewWindow2(ref object ppDisp, ref bool cancel)
            {
                var e = new WebBrowserNewWindow2EventArgs { ppDisp = ppDisp, Cancel = cancel };
                browser.NewWindow2?.Invoke(browser, e);
                ppDisp = e.ppDisp;
                cancel = e.Cancel;
            }
        }
    }

    /// <summary>
    /// The interface is dispatch-based. The DispId on each method is what matches an incoming event
    /// call to that method.
    /// </summary>
    [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface DWebBrowserEvents2
    {
        [DispId(251)]
        void NewWindow2([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object ppDisp, [In, Out] ref bool cancel);
    }

    [ComImport, Guid("6D5140C1-7436-11CE-8034-00AA006009FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IServiceProvider
    {
        void QueryService(ref Guid guidService, ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object ppvObject);
    }

    /// <summary>トラベルログ（閲覧履歴）の列挙方法</summary>
    public enum TLENUMF
    {
        /// <summary>
        /// TLEF_ABSOLUTE (0x31) equals INCLUDE_CURRENT | BACK | FORE, which is 0x01 | 0x10 | 0x20.
        /// </summary>
        TLEF_RELATIVE_INCLUDE_CURRENT = 0x00000001,
        TLEF_RELATIVE_BACK = 0x00000010,
        TLEF_RELATIVE_FORE = 0x00000020,
        TLEF_INCLUDE_UNINVOKEABLE = 0x00000040,
        TLEF_ABSOLUTE = 0x00000031,
    }

    [ComImport, Guid("7EBFDD87-AD18-11D3-A4C5-00C04F72D6B8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITravelLogEntry
    {
        void GetTitle([MarshalAs(UnmanagedType.LPWStr)] ref StringBuilder ppszTitle);

        void GetURL([MarshalAs(UnmanagedType.LPWStr)] ref StringBuilder ppszURL);
    }

    [ComImport, Guid("7EBFDD85-AD18-11D3-A4C5-00C04F72D6B8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumTravelLogEntry
    {
        /// <summary>
        /// PreserveSig makes Next return its HRESULT directly, so the caller must check the result.
        /// The other methods throw when their HRESULT reports failure.
        /// </summary>
        [PreserveSig]
        int Next(int celt, ref ITravelLogEntry rgelt, ref int pceltFetched);

        void Skip(int celt);

        void Reset();

        void Clone(ref IEnumTravelLogEntry ppenum);
    }

    [ComImport, Guid("7EBFDD80-AD18-11D3-A4C5-00C04F72D6B8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITravelLogStg
    {
        void CreateEntry([MarshalAs(UnmanagedType.LPWStr)] string pszUrl, [MarshalAs(UnmanagedType.LPWStr)] string pszTitle, ITravelLogEntry ptleRelativeTo, bool fPrepend, ref ITravelLogEntry pptle);

        void TravelTo(ITravelLogEntry ptle);

        void EnumEntries(TLENUMF flags, ref IEnumTravelLogEntry ppenum);

        void FindEntries(TLENUMF flags, [MarshalAs(UnmanagedType.LPWStr)] string pszUrl, ref IEnumTravelLogEntry ppenum);

        void GetCount(TLENUMF flags, ref int pcEntries);

        void RemoveEntry(ITravelLogEntry ptle);

        void GetRelativeEntry(int iOffset, ref ITravelLogEntry ptle);
    }
}
