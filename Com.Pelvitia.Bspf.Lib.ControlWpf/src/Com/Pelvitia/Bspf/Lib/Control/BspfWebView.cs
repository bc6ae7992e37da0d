/*
 * Hosts a Windows Forms WebBrowser inside a user control and connects it to the app's script
 * bridge, cookie manager, history manager and document and media viewer windows. The constructor
 * creates the embedded browser and the scripting object, which in turn creates the command factory
 * and native execution. SetupBrowser then attaches the navigation handlers and raises
 * WebBrowserCreated. Each navigation runs Navigating, Navigated and DocumentCompleted in turn: the
 * handlers reset pending native commands, copy HttpOnly cookies into the cookie manager, fire
 * Cordova's native-ready channel and may run auto-login, then re-raise the event with this view as
 * sender. History is read and cleared through the browser's COM travel log, and calls that touch
 * the UI are mostly marshalled onto the control's thread with Invoke.
 */
using Com.Pelvitia.Bspf.Lib.ControlWpf;
using Com.Pelvitia.Bspf.Lib.Cordova;
using Com.Pelvitia.Bspf.Lib.Cordova.Plugin;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Resource.Resources;
using Com.Pelvitia.Bspf.Lib.Util;
using Com.Pelvitia.Cordova.Lib;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Forms;

namespace Com.Pelvitia.Bspf.Lib.Control
{
    /// <summary>
    /// Serves both browser interfaces from one WebBrowser; derived classes can supply their own
    /// browser through the virtual Browser property and the SetupBrowser and DisposeBrowser hooks.
    /// </summary>
    public class BspfWebView : UserControl, IBspfWebBrowser, ICordovaWebBrowser
    {
        #region Boolean Types

        /// <summary>
        /// Compared with the HRESULT returned by IEnumTravelLogEntry.Next; the enumeration loops
        /// stop on any other value.
        /// </summary>
        private const int S_OK = 0;
        private const int S_FALSE = 1;

        #endregion

        #region Integer Types

        /// <summary>
        /// Option codes for the urlmon and wininet calls below. The HttpOnly flag makes
        /// InternetGetCookieEx also return cookies that page script cannot read through
        /// document.cookie.
        /// </summary>
        private const int URLMON_OPTION_USERAGENT = 0x10000001;
        private const int INTERNET_COOKIE_HTTPONLY = 0x00002000;
        private const int INTERNET_OPTION_END_BROWSER_SESSION = 42;

        #endregion

        #region String Types

        /// <summary>
        /// Passed by ref to IServiceProvider.QueryService on the browser's ActiveX instance to
        /// reach its travel log storage.
        /// </summary>
        private static Guid SID_STravelLogCursor = new Guid("7EBFDD80-AD18-11d3-A4C5-00C04F72D6B8");
        private static Guid IID_ITravelLogStg = new Guid("7EBFDD80-AD18-11d3-A4C5-00C04F72D6B8");

        #endregion

        #region Logger

        private static readonly ILog Logger = LogManager.GetLogger(typeof(BspfWebView));

        #endregion

        /// <summary>
        /// Exposed to page script as window.external. It is created once in the constructor and
        /// carries the NativeExecution that is reset on every navigation.
        /// </summary>
        public readonly NativeScriptInterface ScriptInterface;
        /// <summary>
        /// Runs neither InitializeComponent nor CreateObjectForScripting, so ScriptInterface,
        /// Context, CommandFactory and the browser field all stay null.
        /// </summary>
        protected BspfWebView() { }
        /// <summary>
        /// The order matters. InitializeComponent must create webBrowser before SetupBrowser
        /// receives it, and ScriptErrorsSuppressed must be set before SetupBrowser copies it. The
        /// callback is subscribed before SetupBrowser so that it receives the WebBrowserCreated
        /// event raised there.
        /// </summary>
        public BspfWebView(IBspfContext c, EventHandler<WebBrowserInstanceEventArgs> onBrowserCreated = null)
        {
            InitializeComponent();
            Context = c;
            ScriptInterface = CreateObjectForScripting(c);
            ScriptErrorsSuppressed = true;
            if (onBrowserCreated != null) WebBrowserCreated += onBrowserCreated;
            SetupBrowser(c, Browser);
        }

        #region API

        [DllImport("urlmon.dll", CharSet = CharSet.Ansi)] //Used for Changing user Agent
        private static extern int UrlMkSetSessionOption(int dwOption, string pBuffer, int dwBufferLength, int dwReserved);

        /// <summary>
        /// Sets the user agent for the process's urlmon session, so it affects every browser in the
        /// process and not only this one.
        /// </summary>
        public void ChangeUserAgent(string Agent) { UrlMkSetSessionOption(URLMON_OPTION_USERAGENT, Agent, Agent.Length, 0); }

        [DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool InternetGetCookieEx(string pchURL, string pchCookieName, StringBuilder pchCookieData, ref uint pcchCookieData, int dwFlags, IntPtr lpReserved);

        [DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool InternetSetOption(int hInternet, int dwOption, string lpBuffer, int dwBufferLength);

        /// <summary>
        /// Reserves a 4096-character buffer and asks for every cookie of the URL, HttpOnly ones
        /// included. It returns the raw cookie string on success, and null when the call fails or
        /// yields nothing.
        /// </summary>
        public string GetCookiesHttpOnly(string uri)
        {
            uint pchCookieData = 4096;
            StringBuilder cookieData = new StringBuilder((int)pchCookieData);
            var cookiesSucceeded = InternetGetCookieEx(uri, null, cookieData, ref pchCookieData, INTERNET_COOKIE_HTTPONLY, IntPtr.Zero);
            if (cookiesSucceeded && cookieData.Length > 0) return cookieData.ToString();
            return null;
        }

        /// <summary>
        /// Ending the browser session through a null handle makes wininet discard session cookies
        /// for the whole process.
        /// </summary>
        public void CloseBrowserSession()
        {
            Logger.Info("CloseBrowserSession is called.");
            InternetSetOption(0, INTERNET_OPTION_END_BROWSER_SESSION, null, 0);
        }

        #endregion

        #region Implementation of IBspfWebBrowser.

        /// <summary>
        /// Members reach the browser through this virtual property, so a subclass can return a
        /// different instance.
        /// </summary>
        protected virtual WebBrowser Browser { get { return webBrowser; } }
        /// <summary>
        /// Reports Uninitialized when there is no browser, instead of throwing.
        /// </summary>
        public WebBrowserReadyState ReadyState { get { return Browser == null ? WebBrowserReadyState.Uninitialized : Browser.ReadyState; } }
        public virtual BspfCookieManager CookieManager { get { return Context.Service.CookieManager; } }

        public virtual IBspfContext Context { get; protected set; }
        public virtual bool IsLoadCompleted { get; protected set; }
        public virtual Uri Url { get; set; }
        public ITabItemContent TabHeader { get; set; }
        public BspfCommandFactory CommandFactory { get; protected set; }
        /// <summary>
        /// Reads CommandFactory, which is only set by CreateObjectForScripting during construction.
        /// </summary>
        public BspfPlugin BspfPlugin { get { return CommandFactory.BspfPlugin; } }
        public virtual SecureLocalStoragePlugin SlsPlugin { get; set; }

        private bool isOpeningDocumentViewer;
        /// <summary>
        /// The lock object is static and so shared by all instances, while the flag it guards
        /// belongs to each instance. The flag is written from the viewer's Closed handler as well
        /// as from the opening code.
        /// </summary>
        private static object lockObject = new object();
        public bool IsOpeningDocumentViewer {
            get { lock (lockObject) { return isOpeningDocumentViewer; } }
            set { lock (lockObject) { isOpeningDocumentViewer = value; } }
        }

        private bool _scriptErrorsSuppressed;
        /// <summary>
        /// The value is kept in a field so that SetupBrowser can apply it to the browser it
        /// configures.
        /// </summary>
        public bool ScriptErrorsSuppressed {
            get { return _scriptErrorsSuppressed; }
            set {
                _scriptErrorsSuppressed = value;
                if (Browser != null) Browser.ScriptErrorsSuppressed = _scriptErrorsSuppressed;
            }
        }

        /// <summary>
        /// These events are raised from the browser handlers after this control's own processing,
        /// with this control as sender.
        /// </summary>
        public event WebBrowserNavigatingEventHandler Navigating;
        public event WebBrowserNavigatedEventHandler Navigated;
        public event WebBrowserDocumentCompletedEventHandler DocumentCompleted;
        public event EventHandler<WebBrowserInstanceEventArgs> WebBrowserCreated;
        public event EventHandler<WebBrowserInstanceEventArgs> WebBrowserDisposing;

        #endregion

        #region Eventhandlers.

        /// <summary>
        /// Turns off the browser's own context menu and shortcut keys. WebBrowserCreated is raised
        /// in the finally block, so subscribers are told about the browser even if wiring it up
        /// throws.
        /// </summary>
        protected virtual void SetupBrowser(IBspfContext c, WebBrowser b)
        {
            try {
                b.IsWebBrowserContextMenuEnabled = false;
                b.WebBrowserShortcutsEnabled = false;
                b.ScriptErrorsSuppressed = ScriptErrorsSuppressed;
                b.ObjectForScripting = ScriptInterface;
                b.Navigated += BrowserNavigated;
                b.DocumentCompleted += BrowserDocumentCompleted;
                b.Navigating += BrowserNavigating;
                var bx = b as WebBrowserEx;
                // Popup requests can only be intercepted on WebBrowserEx; a plain WebBrowser keeps
                // its default handling.
                if (bx != null) bx.NewWindow2 += OnNewWindow2;
            } finally {
                if (WebBrowserCreated != null) WebBrowserCreated(this, new WebBrowserInstanceEventArgs(b));
            }
        }

        /// <summary>
        /// Undoes SetupBrowser. WebBrowserDisposing is raised before disposal, and only if the
        /// handlers were detached without error. Exceptions from Dispose are logged and not
        /// rethrown.
        /// </summary>
        protected virtual void DisposeBrowser(IBspfContext c, WebBrowser b)
        {
            try {
                b.ObjectForScripting = null;
                b.Navigated -= BrowserNavigated;
                b.DocumentCompleted -= BrowserDocumentCompleted;
                b.Navigating -= BrowserNavigating;
                var bx = b as WebBrowserEx;
                if (bx != null) bx.NewWindow2 -= OnNewWindow2;
                if (WebBrowserDisposing != null) WebBrowserDisposing(this, new WebBrowserInstanceEventArgs(b));
            } finally {
                try {
                    b.Dispose();
                } catch (Exception e) {
                    Logger.Error("Exception has occurred in DisposeBrowser.", e);
                }
            }
        }

        public event WebBrowserEx.WebBrowserNewWindow2EventHandler NewWindow2;
        /// <summary>
        /// If anyone handles NewWindow2, the popup is left to them. Otherwise a new form the size
        /// of this control, owned by it, hosts a fresh WebBrowserEx. Handing back its Application
        /// object through ppDisp makes the popup's content load there. The same handler is attached
        /// to the new browser, so popups opened from a popup are handled the same way.
        /// </summary>
        protected virtual void OnNewWindow2(object sender, WebBrowserEx.WebBrowserNewWindow2EventArgs e)
        {
            if (NewWindow2 != null) {
                NewWindow2(this, e);
            } else {
                var browser = new WebBrowserEx() { Dock = DockStyle.Fill };
                var parent = new Form() { Width = Width, Height = Height, Controls = { browser } };
                parent.Show(this);
                e.ppDisp = browser.Application;
                browser.RegisterAsBrowser = true;
                browser.NewWindow2 += OnNewWindow2;
            }
        }

        #endregion

        #region MVC

        /// <summary>
        /// Builds the objects in dependency order: the script interface, a command factory wrapping
        /// it, and a native execution using that factory, which is then linked back into the
        /// interface. Setting CommandFactory here is what makes BspfPlugin usable after
        /// construction.
        /// </summary>
        protected virtual NativeScriptInterface CreateObjectForScripting(IBspfContext c)
        {
            var scriptInterface = new NativeScriptInterface(this, c);
            CommandFactory = new BspfCommandFactory(scriptInterface);
            var myNativeExecution = new NativeExecution(this, CommandFactory);
            scriptInterface.NativeExecution = myNativeExecution;
            return scriptInterface;
        }

        #endregion

        #region Navigation

        /// <summary>
        /// Reads the document URL's cookies, HttpOnly ones included, and stores them under the
        /// browser URL. A debug line is logged only when the manager reports a change. If there are
        /// no cookies, null is passed on.
        /// </summary>
        protected virtual void UpdateCookie(WebBrowser b)
        {
            var doc = b.Document;
            if (doc == null) return;
            string cookie = GetCookiesHttpOnly(doc.Url.ToString());
            if (CookieManager.AddOrUpdate(b.Url, cookie)) Logger.Debug("Cookie updated (" + b.Url + ")");
        }

        public virtual void LoginAuto() { LoginAuto(Browser, Context.Settings); }
        /// <summary>
        /// Runs the page's requestLogin only on local server pages, the local login page or pages
        /// the configured server marks as auto-login targets. Any other page is skipped and logged.
        /// </summary>
        public virtual void LoginAuto(WebBrowser b, IBspfSettings s)
        {
            var doc = b.Document;
            if (doc == null) return;
            var u = b.Url;
            var login = s.AutoLoginName.Replace("\\", "\\\\").Replace("'", "\\'");
            // Backslashes and single quotes are escaped so the values stay inside the quoted JS arguments. A null
            // password is sent as an empty string.
            var password = (s.AutoLoginPassword ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'");
            // Braces are doubled for string.Format. A page without requestLogin throws a
            // ReferenceError, which the catch turns into a console message.
            var js = string.Format("try {{ if (requestLogin) {{ requestLogin('{0}', '{1}'); }} else {{ console.log('The requestLogin function is not defined.'); }} }} catch (e) {{ console.log('requestLogin function is not defined.'); }}", login, password);
            var server = Context.Server;
            if (PathUtil.IsLocalServerPage(u.ToString())
                || PathUtil.IsLocalLoginPage(u.ToString())
                || (server != null && server.IsAutoLoginTarget(u))) {
                ExecScript(js);
            } else {
                Logger.Info("Auto login skipped (" + u + ")");
            }
        }

        /// <summary>
        /// Invoke runs the lambda on the UI thread, but because the lambda is async it returns at
        /// the first await. The flag blocks a second viewer while one is opening or open. It is
        /// cleared when the window closes or when an error occurs. Nothing happens if a viewer
        /// already shows the same content.
        /// </summary>
        public void OpenDocumentViewer(string url, Content c = null)
        {
            this.Invoke(new Action(async () =>
            {
                if (IsOpeningDocumentViewer) return;

                try {
                    if (c != null && BspfDocumentViewerExWindow.ActiveSameDocument(c.ContentUuid)) return;

                    IsOpeningDocumentViewer = true;

                    var w = await BspfDocumentViewerExWindow.ReplaceNewSingleInstance();
                    w.ContentUuid = c == null ? null : c.ContentUuid;
                    w.DocumentUrl = url;
                    w.Width = Width;
                    w.Height = Height;
                    w.Owner = System.Windows.Application.Current.MainWindow;

                    EventHandler @on_closed = (s, e) =>
                    {
                        IsOpeningDocumentViewer = false;
                        try {
                            // Download-restricted content has its local file deleted once the
                            // viewer closes.
                            if (c != null && c.IsDownloadRestricted) Context.ContentFileSystemManager.Delete(c);
                        } catch (Exception ex) {
                            Logger.Error("Unexpected error has occurred on document viewer closed.", ex);
                        }
                    };

                    w.Closed += on_closed;

                    ControlUtil.AdjustScreen(w);
                    // Windows 10 and later keep the modal viewer out of the taskbar.
                    if (Environment.OSVersion.Version.Major >= 10) w.ShowInTaskbar = false;
                    // Blocks until the viewer closes; by then the Closed handler has reset the
                    // flag.
                    w.ShowDialog();
                } catch (Exception ex) {
                    IsOpeningDocumentViewer = false;
                    Logger.Error("Unexpected error has occurred in OpenDocumentViewer.", ex);
                    System.Windows.Forms.MessageBox.Show(MessageResources.Warn_Cannot_Process, ControlResources.Label_Info);
                }
            }));
        }

        /// <summary>
        /// Works like OpenDocumentViewer but without the re-entry flag, and the window is created
        /// synchronously.
        /// </summary>
        public void OpenMediaViewer(string url, Content c = null)
        {
            this.Invoke(new Action(() =>
            {
                try {
                    if (c != null && BspfVideoWindow.ActiveSameDocument(c)) return;

                    var w = BspfVideoWindow.ReplaceNewSingleInstance(url, true, c);
                    w.Width = Width;
                    w.Height = Height;
                    w.Owner = System.Windows.Application.Current.MainWindow;

                    EventHandler @on_closed = (s, e) =>
                    {
                        try {
                            if (c != null && c.IsDownloadRestricted) Context.ContentFileSystemManager.Delete(c);
                        } catch (Exception ex) {
                            Logger.Error("Unexpected error has occurred on media viewer closed.", ex);
                        }
                    };

                    w.Closed += on_closed;

                    ControlUtil.AdjustScreen(w);
                    if (Environment.OSVersion.Version.Major >= 10) w.ShowInTaskbar = false;
                    w.ShowDialog();
                } catch (Exception ex) {
                    Logger.Error("Unexpected error has occurred in OpenMediaViewer.", ex);
                    System.Windows.Forms.MessageBox.Show(MessageResources.Warn_Cannot_Process, ControlResources.Label_Info);
                }
            }));
        }

        /// <summary>
        /// Wraps the id and data in a Cordova message and sends it through the context's service.
        /// </summary>
        public void PostMessage(string id, object data = null)
        {
            Context.Service.SendBspfMessage(
                BspfMessageArgs.CreateCordovaMessage(Context, id, data)
            );
        }

        /// <summary>
        /// For a URL the history manager ignores, the navigation is cancelled and repeated in the
        /// direction the user was moving, so ignored entries are stepped over. Navigation is reset
        /// to Browse on every path, and Navigating is always raised from the finally block.
        /// </summary>
        protected virtual void BrowserNavigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            try {
                if (Context.WebViewManager.HistoryManager.IsIgnore(e.Url)) {
                    e.Cancel = true;
                    if (Context.WebViewManager.HistoryManager.Navigation == Bspf.Lib.Cms.WebPageHistoryManager.BrowserNavigation.Back) GoBack();
                    else if (Context.WebViewManager.HistoryManager.Navigation == Bspf.Lib.Cms.WebPageHistoryManager.BrowserNavigation.Forward) GoForward();
                    Context.WebViewManager.HistoryManager.Navigation = Bspf.Lib.Cms.WebPageHistoryManager.BrowserNavigation.Browse;
                    return;
                }

                Context.WebViewManager.HistoryManager.Navigation = Bspf.Lib.Cms.WebPageHistoryManager.BrowserNavigation.Browse;

                // Navigations that are not browser targets leave Url, the load flag and pending
                // commands unchanged.
                if (!PathUtil.IsBrowserTarget(e.Url)) return;
                if (Lib.Util.PathUtil.IsLocalServerPage(e.Url.ToString())) {
                    // Only local server pages clear the load flag; BrowserDocumentCompleted sets
                    // it again.
                    IsLoadCompleted = false;
                }
                Url = e.Url;

                var exe = ScriptInterface.NativeExecution;
                // Commands pending from the previous page are dropped when a new navigation
                // starts.
                if (exe != null) exe.ResetAllCommands();

                if (Context.Settings.IsKeyboardAutoDisplay) VirtualKeyboardUtil.HideVirtualKeyboard();
            } catch (Exception ex) {
                Logger.Error("Unexpected error has occurred in BrowserNavigating.", ex);
            } finally {
                if (Navigating != null) Navigating(this, e);
            }
        }

        /// <summary>
        /// The outer finally marks the load complete, records the URL and raises DocumentCompleted
        /// even if the cookie update or keyboard setup throws.
        /// </summary>
        protected virtual void BrowserDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            Logger.Info("Document completed: " + e.Url);
            try {
                /* Cookie情報更新 */
                UpdateCookie(Browser);

                if (Context.Settings.IsKeyboardAutoDisplay)
                {
                    InitSoftwareKeyboardEvent(webBrowser.Document);
                }

                try {
                    // setTimeout 0 defers firing onNativeReady until the current script run
                    // returns, and only pages that loaded cordova run it. Errors in the script are
                    // swallowed.
                    var bootJs = "if (typeof(cordova) === 'object') {(function(){ window.setTimeout(function(){ try { cordova.require('cordova/channel').onNativeReady.fire(); } catch (e) {} }, 0); })()};";
                    ExecScript(bootJs);
                } catch (Exception) {
                } finally { 
                    //　サーバの自動ログイン処理追加
                    Server server = Context.Server;
                    Uri url = e.Url;
                    // Auto-login runs in the finally block, so it is attempted even when the boot
                    // script fails.
                    if (Context.Settings.IsAutoLogin) {
                        if (PathUtil.IsLocalLoginPage(url.ToString())
                            || (server != null && server.IsAutoLoginTarget(e.Url))) {
                            Action a = () => { LoginAuto(Browser, Context.Settings); };
                            this.Invoke(a);
                        }
                    }
                }
            } finally {
                IsLoadCompleted = true;
                Url = e.Url;
                if (DocumentCompleted != null) DocumentCompleted(this, e);
            }
        }
        
        protected virtual void BrowserNavigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // Lets the script interface respond to the new URL before subscribers hear of it.
            ScriptInterface.ProcessBrowserNavigated(e.Url);
            if (Navigated != null) Navigated(this, e);

        }
        
        #endregion

        #region Browser

        /// <summary>
        /// Goes through execScript, the IE window method that evaluates a string. It is marshalled
        /// onto the browser's thread and does nothing when no document is loaded.
        /// </summary>
        public void ExecScript(string script)
        {
            InvokeScript("execScript", new string[] { script });
        }

        public void InvokeScript(string method, object[] args)
        {
            Browser.Invoke(new Action(() =>
            {
                if (Browser.Document != null) Browser.Document.InvokeScript(method, args);
            }));
        }

        public virtual void Navigate(string url)
        {
            Browser.Navigate(url);
        }
       
        #endregion

        #region ソフトウェアキーボード対応
        
        /// <summary>
        /// Shows the on-screen keyboard when a text-like input gains focus and hides it when focus
        /// leaves. Only inputs in the document at completion get the handlers.
        /// </summary>
        private void InitSoftwareKeyboardEvent(HtmlDocument htmlDocument)
        {
            HtmlElementCollection inputElementCollection = htmlDocument.GetElementsByTagName("input");
            foreach (HtmlElement element in inputElementCollection)
            {
                string type = element.GetAttribute("type");
                // Submit, radio and checkbox inputs take no typed text, so they get no keyboard
                // handlers.
                if (type == null || type == "submit" || type == "radio" || type == "checkbox") continue;
                element.GotFocus += (HtmlElementEventHandler)((object o, HtmlElementEventArgs args) =>
                {
                    VirtualKeyboardUtil.ShowVirtualKeyboard();
                });
                element.LostFocus += (HtmlElementEventHandler)((object o, HtmlElementEventArgs args) =>
                {
                    VirtualKeyboardUtil.HideVirtualKeyboard();
                });

            }
        }
        #endregion

        #region Refresh

        public void Reload()
        {
            // Does nothing unless the page has fully loaded. It does a complete refresh, and for
            // local server pages it also navigates to the same URL again. Exceptions are
            // swallowed.
            this.Invoke(new Action(() => { try { if (Browser.ReadyState != WebBrowserReadyState.Complete) return; var u = Browser.Url; Browser.Refresh(WebBrowserRefreshOption.Completely); if (!Lib.Util.PathUtil.IsLocalServerPage(u.ToString())) return; Browser.Navigate(u); } catch { } }));
        }

        public void Renavigate()
        {
            // Refreshes completely, then navigates to the current URL again, whatever the ready
            // state. Exceptions are swallowed.
            this.Invoke(new Action(() => { try { Browser.Refresh(WebBrowserRefreshOption.Completely); Browser.Navigate(Browser.Url); } catch { } }));
        }

        #endregion

        #region Backward/Forward.

        /// <summary>
        /// True only when a server is configured and at least one back entry is neither ignored nor
        /// under the server's home URL plus "public"; the answer then comes from the browser. For
        /// example, if every back entry starts with that public prefix, the result is false.
        /// </summary>
        public bool CanGoBack {
            get {
                var m = Context.WebViewManager.HistoryManager;
                if (Context.Server != null) {
                    var pub = Context.Server.UrlOfHome + "public"; // サーバを跨いだ遷移はアプリで引き継いではならない.
                    foreach (var uri in getHistoryUris()) {
                        if (m.IsIgnore(new Uri(uri))) continue;
                        else if (uri.StartsWith(pub)) continue;
                        return Browser.CanGoBack;
                    }
                }
                return false;
            }
        }

        public bool CanGoForward { get { return Browser.CanGoForward; } }
        
        /// <summary>
        /// Navigation is set to Back before moving, so BrowserNavigating keeps going backward past
        /// ignored entries. The call always returns true.
        /// </summary>
        public bool GoBack()
        {
            this.Invoke(new Action(() => { try { Context.WebViewManager.HistoryManager.Navigation = Com.Pelvitia.Bspf.Lib.Cms.WebPageHistoryManager.BrowserNavigation.Back; Browser.GoBack(); } catch {} }));
            return true;
        }

        public bool GoForward()
        {
            this.Invoke(new Action(() => { try { Context.WebViewManager.HistoryManager.Navigation = Com.Pelvitia.Bspf.Lib.Cms.WebPageHistoryManager.BrowserNavigation.Forward; Browser.GoForward(); } catch { } }));
            return true;
        }
        
        /// <summary>
        /// Only shows the loading indicator; no page is reloaded.
        /// </summary>
        public void ForceReload()
        {
            ShowLoading();
        }

        /// <summary>
        /// Collects every back entry from the travel log before removing any, so the enumeration
        /// finishes before the log changes. Each entry is released after its removal. Afterwards
        /// the action bar is asked to refresh its back and forward state.
        /// </summary>
        public void ClearHistory()
        {
            Logger.Info("ClearHistory is called.");
            var serviceProvider = Browser.ActiveXInstance as IServiceProvider;
            var ppv = new object();
            serviceProvider.QueryService(ref SID_STravelLogCursor, ref IID_ITravelLogStg, out ppv);
            var tls = ppv as ITravelLogStg;
            IEnumTravelLogEntry entry = null;
            try {
                tls.EnumEntries(TLENUMF.TLEF_RELATIVE_BACK, ref entry);
                int entryCount = 0;
                ITravelLogEntry travelLogEntry = null;
                var entrys = new List<ITravelLogEntry>();
                // Fetches one entry at a time and stops on any HRESULT other than S_OK or when no
                // entry is returned.
                while (entry.Next(1, ref travelLogEntry, ref entryCount) == S_OK && travelLogEntry != null) {
                    entrys.Add(travelLogEntry);
                    entryCount++;
                }
                foreach(var te in entrys) {
                    try { tls.RemoveEntry(te); } finally { Marshal.ReleaseComObject(te); }
                }
            } finally {
                Marshal.ReleaseComObject(entry);
                Marshal.ReleaseComObject(ppv);
                Logger.Info("ClearHistory is finished.");
            }
            Context.Service.SendBspfMessage(new BspfMessageArgs(Context, BspfMessageArgs.MSG_UPDATE_ACTIONBAR_STATUS_REQUEST, null));
        }

        /// <summary>
        /// Lists the back-history URLs in the travel log's enumeration order. CanGoBack uses it to
        /// decide whether going back is allowed.
        /// </summary>
        public List<String> getHistoryUris()
        {
            var serviceProvider = Browser.ActiveXInstance as IServiceProvider;
            var ppv = new object();
            serviceProvider.QueryService(ref SID_STravelLogCursor, ref IID_ITravelLogStg, out ppv);
            var tls = ppv as ITravelLogStg;
            IEnumTravelLogEntry entry = null;
            try {
                tls.EnumEntries(TLENUMF.TLEF_RELATIVE_BACK, ref entry);
                ITravelLogEntry travelLogEntry = null;
                int entryCount = 0;
                var l = new List<string>();
                while (entry.Next(1, ref travelLogEntry, ref entryCount) == S_OK && travelLogEntry != null) {
                    var sb = new StringBuilder();
                    travelLogEntry.GetURL(ref sb);
                    l.Add(sb.ToString());
                    entryCount++;
                }
                return l;
            } finally {
                Marshal.ReleaseComObject(entry);
                Marshal.ReleaseComObject(ppv);
            }
        }

        /// <summary>
        /// Does nothing without a tab header. Passing false switches the header back to its main
        /// view.
        /// </summary>
        public void ShowLoading(bool loading = true)
        {
            if (TabHeader == null) return;
            this.Invoke(new Action(() =>
            {
                if (loading) TabHeader.ShowLoading();
                else         TabHeader.ShowMain();
            }));
        }

        #endregion

        #region 自動生成物

        /// <summary>
        /// Disposes designer components before the base control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: a single WebBrowser docked to fill the control.
        /// </summary>
        private void InitializeComponent()
        {
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser
            // 
            this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser.Location = new System.Drawing.Point(0, 0);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new System.Drawing.Size(599, 410);
            this.webBrowser.TabIndex = 0;
            // 
            // BspfWebView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.webBrowser);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "BspfWebView";
            this.Size = new System.Drawing.Size(599, 410);
            this.ResumeLayout(false);}

        #endregion

        #region Members.

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.WebBrowser webBrowser;
        
        #endregion
    }
}
