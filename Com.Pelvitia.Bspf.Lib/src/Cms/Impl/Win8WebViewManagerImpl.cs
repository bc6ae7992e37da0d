/*
 * Drives the embedded browser for a context and decides how each page request is opened. MoveTo is
 * the central path: direct URLs are navigated at once, while content requests are logged and then
 * sent to an application launcher, the system browser, an internal viewer or download, or an HTML
 * view. HTML applications go to a new browser through a service message. Browser must be set
 * before any navigation member is used, because the constructor creates only the cookie and
 * history managers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Com.Pelvitia.Bspf.Lib.Cordova;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Logic;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity.Log;
using Com.Pelvitia.Bspf.Lib.Util;
using log4net;

namespace Com.Pelvitia.Bspf.Lib.Cms.Impl {
    public class Win8WebViewManagerImpl : IWebViewManager, IDisposable {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Win8WebViewManagerImpl));

        /* コンテキスト情報 */

        public readonly IBspfContext Context;

        /* ブラウザ制御用のオブジェクト */

        public Content CurrentContent { get; set; }

        public WebPageHistoryManager HistoryManager { get; set; }

        public BspfCookieManager CookieManager { get; set; }

        /// <summary>
        /// Returns null when the context has no server; otherwise reads the "_session_id" cookie
        /// stored under the server's cookie origin.
        /// </summary>
        public BspfCookieDto SessionCookie {
            get {
                Server server = Context.Server;
                if (server == null) return null;
                return CookieManager.GetCookie(server.CookieOrigin, "_session_id");
            }
        }

        public virtual bool CanGoBack => Browser.CanGoBack;

        public virtual bool CanGoForward => Browser.CanGoForward;

        public IBspfWebBrowser Browser { get; set; }

        public bool IsLoadCompleted => Browser.IsLoadCompleted;

        public Uri Url => Browser.Url;

        public void CallScript(string statement) {
            Browser.ExecScript(statement);
        }

        public Win8WebViewManagerImpl(IBspfContext context) {
            Context = context;
            CookieManager = new BspfCookieManager();
            HistoryManager = new WebPageHistoryManager();
        }

        public void LoadPage(string url, string tabId = null) {
            if (tabId == null) {
                Browser.Navigate(url);
            }
            else {
                Browser.Navigate(url);
            }
        }

        /// <summary>
        /// With no content this falls back to plain navigation. Otherwise it does not touch the
        /// current Browser and instead asks the service for a new browser through an
        /// MSG_NEW_BROWSER message.
        /// </summary>
        public void LoadPage(string url, Content content, string tabId = null) {
            if (content == null) {
                LoadPage(url, tabId);
                return;
            }
            Context.Service.SendBspfMessage(new BspfMessageArgs(Context, BspfMessageArgs.MSG_NEW_BROWSER, new BrowserMessageDto(Context, url, content)));
        }

        public void OpenDocumentViewer(String url, Content c = null) {
            Browser.OpenDocumentViewer(url, c);
        }

        public void OpenMediaViewer(String url, Content c = null) {
            Browser.OpenMediaViewer(url, c);
        }

        /// <summary>
        /// The document viewer is checked before the media player, so a URL supported by both opens
        /// as a document. The Uri constructor throws for a relative or malformed string. A false
        /// result tells the caller that neither internal viewer applies.
        /// </summary>
        public bool OpenInternalViewer(String url, Content c) {
            Uri uri = new Uri(url);
            if (ContentUtil.IsInternalDocViewerSupported(uri)) {
                this.OpenDocumentViewer(url, c);
                return true;
            }
            if (ContentUtil.IsInternalMediaPlayerSupported(uri)) {
                this.OpenMediaViewer(url, c);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The offline flag is not read; the page script processInitialPage() is run on a
        /// thread-pool task, and the call finishes when that task does.
        /// </summary>
        public async Task NotifyOfflineModeChanged(bool offline) {
            await Task.Run(() => {
                CallScript("processInitialPage();");
            });
        }

        /// <summary>
        /// Logged-in users get the top page content refreshed by TopPageLogic; a null result is
        /// logged and raised as PageLoadFailureException. Logged-out users go to the local web
        /// server's login page when offline, and to the server login page when online.
        /// </summary>
        public async Task LoadTopPage(bool historyFlag = true) {
            IContentCacheManager cacheManager = Context.PersistenceManager.ContentCacheManager;


            var server = Context.Server;
            if (Context.LoginInfo.IsLoggedIn) {
                Content content = await (new TopPageLogic(Context)).Update(true);
                if (content == null) {
                    string failReason = "Top page content is not found. (User: " + Context.LoginInfo.User.LoginName + ", Server: " + server.Origin + ")";
                    Logger.Warn(failReason);

                    throw new PageLoadFailureException(failReason);
                }
                var wdto = new WebPageDto(Context) {Content = content};
                await MoveTo(wdto, historyFlag);
            }
            else {
                if (Context.IsOnline == false)
                {
                    var wdto = new WebPageDto(Context);
                    wdto.Url = Context.Service.WebServer.UrlOfLoginPage;
                    await MoveTo(wdto, historyFlag);
                }
                else
                {
                    // The server login route always calls MoveTo with history on, whatever
                    // historyFlag was passed here.
                    await MoveToServerLoginPage(server);
                }
            }
        }

        /// <summary>
        /// With no server given, the context's current server supplies the login URL.
        /// </summary>
        public async Task MoveToServerLoginPage(Server server = null) {
            if (server == null) server = Context.Server;

            var wdto = new WebPageDto(Context);
            wdto.Url = server.UrlOfLogin;
            await MoveTo(wdto);
        }

        public async Task MoveTo(WebPageDto wdto, bool historyFlag = true) {
            // A new tab never records history, whatever the caller passed.
            historyFlag = !wdto.IsNewTab && historyFlag;

            // 直接遷移が必要ならば
            if (wdto.IsUrlDirect) {
                Logger.Info("Move to '" + wdto.Url + "'.");
                if (wdto.IsNewTab) {
                    LoadPage(wdto.Url, "new");
                }
                else {
                    LoadPage(wdto.Url);
                }
                return;
            }

            // Logging comes before dispatch, so application URLs and links are logged even though
            // they never reach the browser.
            InsertOperationLog(wdto);

            if (wdto.Content.ContentTypeAsContentType == ContentType.ApplicationURL) {
                await ProcessApplicationUrl(wdto);
                return;
            }

            var type = wdto.Content.ContentTypeAsContentType;
            // Links marked for internal move stay in the current browser. Any other link must be
            // an absolute http or https URL and is handed to Process.Start, which opens it with
            // the shell's default handler; anything else is only logged.
            if (type == ContentType.URLLink) {
                if (wdto.Content.IsWebViewInternalMove)
                {
                    LoadPage(wdto.Content.Url);
                    return;
                }
                Uri linkUri;
                if (!Uri.TryCreate(wdto.Content.Url, UriKind.Absolute, out linkUri)
                    || (linkUri.Scheme != Uri.UriSchemeHttp && linkUri.Scheme != Uri.UriSchemeHttps)) {
                    Logger.Warn("Unsupported URL link: " + wdto.Content.Url);
                    return;
                }
                var psi = new ProcessStartInfo(linkUri.AbsoluteUri);
                Process.Start(psi);
                return;
            }

            IContentFileSystem fileSystem = await LoadOrCreateFileSystem(wdto);
            wdto.ContentFileSystem = fileSystem;
            // An explicit page path takes priority over the content's own path. For example, a
            // Path of "sub/page.html" is used instead of ContentPath.
            string path = String.IsNullOrEmpty(wdto.Path) ? wdto.Content.ContentPath : wdto.Path;
            string url = fileSystem.GetRelativeUri(path);

            // The binary check comes before the HTML application check, so a non-HTML file inside
            // an HTML application content is still handled as a binary.
            if (IsBinary(url)) {
                await ProcessBinary(wdto, url);
                return;
            }

            // DOCがHTML コンテンツ
            if (wdto.Content.ContentTypeAsContentType == ContentType.HTMLApplication) {
                ProcessHtmlApplication(wdto, url, historyFlag);
            }
            // DOCがデフォルト
            else {
                if (wdto.IsNewTab) {
                    LoadPage(url, "new");
                } else {
                    LoadPage(url);
                }
            }
        }

        /// <summary>
        /// The operation defaults to ContentShow. It is replaced by an API-specific code only when
        /// the request came through the content API and the content type is one of the five listed.
        /// </summary>
        void InsertOperationLog(WebPageDto wdto) {
            var operation = UserOperationType.ContentShow;

            if (wdto.IsContentApi) {
                if (wdto.Content.ContentTypeAsContentType == ContentType.File) {
                    operation = UserOperationType.ContentOpenFileApi;
                } else if (wdto.Content.ContentTypeAsContentType == ContentType.URLLink) {
                    operation = UserOperationType.ContentOpenUrlLinkApi;
                } else if (wdto.Content.ContentTypeAsContentType == ContentType.HTMLApplication) {
                    operation = UserOperationType.ContentOpenHtmlAppApi;
                } else if (wdto.Content.ContentTypeAsContentType == ContentType.ApplicationURL) {
                    operation = UserOperationType.ContentOpenAppUrlApi;
                } else if (wdto.Content.ContentTypeAsContentType == ContentType.ApplicationNative) {
                    operation = UserOperationType.ContentOpenNativeAppApi;
                }
            }

            OperationLog log = LogEntityUtil.InsertOperationLogFromContent(wdto.Content, Context, operation);

            if (log != null) {
                string contentName = (wdto.Content == null) ? "N/A" : wdto.Content.ContentName;
                string contentUuid = (wdto.Content == null) ? "N/A" : wdto.Content.ContentUuid;

                Logger.InfoFormat("Insert operation log (ID: {0}, OP: {1}, Page: {2}, UUID: {3}, Name: {4})",
                    log.Id, log.OperationCodeAlias, log.TargetTypeAlias, contentUuid, contentName);
            }
        }

        /// <summary>
        /// A non-empty ApplicationUrl on the content wins; otherwise the request URL is used as the
        /// launch URL.
        /// </summary>
        protected virtual async Task ProcessApplicationUrl(WebPageDto wdto) {
            string url = (wdto.Content != null && !string.IsNullOrEmpty(wdto.Content.ApplicationUrl))
                ? wdto.Content.ApplicationUrl
                : wdto.Url;

            var launchDto = new ApplicationLaunchDto {
                UrlOfLaunch = url
            };

            await Context.RunApplication(launchDto);
        }

        /// <summary>
        /// A cached file system is reused only if CheckAvailable succeeds. If the check fails, the
        /// cached one is disposed and a new one is created. Whichever file system results is
        /// checked once more, and on failure it is disposed before the exception is rethrown, so
        /// the caller never gets an unavailable one.
        /// </summary>
        protected virtual async Task<IContentFileSystem> LoadOrCreateFileSystem(WebPageDto wdto) {
            IContentFileSystem fileSystem = Context.ContentFileSystemManager.GetAvailableFileSystemCache(wdto.Content);
            if (fileSystem == null) {
                fileSystem = await
                    Context.ContentFileSystemManager.CreateFileSystem(wdto.Content, wdto.LoginInfo, wdto.Server);
                Logger.Debug($"Create new file system (UUID: {wdto.Content.ContentUuid}, {wdto.LoginInfo.UserId})");
            } else {
                try {
                    await fileSystem.CheckAvailable();
                    fileSystem.UpdateLastAccessedAt();
                    Logger.Debug($"Use cached file system (UUID: {wdto.Content.ContentUuid}, {wdto.LoginInfo.UserId})");
                } catch {
                    fileSystem.Dispose();
                    fileSystem = null;
                }
                if (fileSystem == null) {
                    fileSystem = await
                        Context.ContentFileSystemManager.CreateFileSystem(wdto.Content, wdto.LoginInfo, wdto.Server);
                }
            }

            try {
                await fileSystem.CheckAvailable();
            } catch (System.Exception e) {
                fileSystem.Dispose();
                throw e;
            }

            return fileSystem;
        }

        /// <summary>
        /// When another tab already shows the same content, the first such tab is selected and
        /// nothing is loaded.
        /// </summary>
        private void ProcessHtmlApplication(WebPageDto wdto, string url, bool historyFlag = true) {
            IList<IBspfContext> sameContentTabs = PathUtil.FindSameContentTabs(Context, wdto.Content);
            if (sameContentTabs.Count > 0) {
                Context.Service.RequestContextSelected(sameContentTabs[0].Id);
                return;
            }
            // The "http" prefix test also matches https URLs.
            if (!url.StartsWith("http")) {
                LoadPage(url, "new");
            }
            else {
                Uri uri = new Uri(url);
                ContentAssign ch = Context.PersistenceManager.ContentAssignManager.AssignHost(wdto.Content);
                url = "http://" + ch.HostName + ":" + ch.Port + uri.PathAndQuery;
                LoadPage(url, wdto.Content, "new");
            }
        }

        /// <summary>
        /// An internal viewer is tried first unless the content is marked ExternalOnly. Otherwise,
        /// or when no internal viewer supports the URL, the file is downloaded and passed to
        /// LaunchUtil.
        /// </summary>
        private async Task ProcessBinary(WebPageDto wdto, string url) {


            Content content = wdto.Content;
            if (content != null && content.ViewTypeAsViewType != ViewType.ExternalOnly
                && this.OpenInternalViewer(url, wdto.Content)) {
                return;
            }
            Task<FileInfo> logic = new FileDownloadLogic(Context).Download(url);
            FileInfo file = await logic;
            LaunchUtil.Execute(file);
        }

        /// <summary>
        /// Besides clearing the browser history, this puts the history manager back into the Browse
        /// navigation mode.
        /// </summary>
        public void ClearHistory() {
            Browser.ClearHistory();
            HistoryManager.Navigation = WebPageHistoryManager.BrowserNavigation.Browse;
        }
         

        public void GoBack() {
            Browser.GoBack();
        }

        public void GoForward() {
            Browser.GoForward();
        }

        /// <summary>
        /// Matching is done on the lowercased local path, and anything that does not end in .html
        /// or .htm counts as binary. For example, "/docs/a.PDF" is binary, while "/index.HTM" is
        /// not.
        /// </summary>
        public bool IsBinary(string url) {
            Uri uri = new Uri(url);
            string path = uri.LocalPath.ToLower();
            return !path.EndsWith(".html") && !path.EndsWith(".htm");
        }

        /// <summary>
        /// A null message completes without sending anything. Only the TextFromResource and Toast
        /// types are forwarded to the service, as MSG_SHOW_MESSAGE and MSG_SHOW_TOAST; other types
        /// are ignored.
        /// </summary>
        public async Task ShowMessage(INotificationMessageDto dto) {
            if (dto == null) {
                await Task.Run(() => {
                });
                return;
            }
            switch (dto.MessageType) {
                case NotificationMessageType.TextFromResource:
                    Context.Service.SendBspfMessage(new BspfMessageArgs(Context, BspfMessageArgs.MSG_SHOW_MESSAGE, dto));
                    break;
                case NotificationMessageType.Toast:
                    Context.Service.SendBspfMessage(new BspfMessageArgs(Context, BspfMessageArgs.MSG_SHOW_TOAST, dto));
                    break;
            }
        }

        /// <summary>
        /// There is no await in this method, so the browser call runs synchronously and the
        /// returned task is already complete.
        /// </summary>
        public async Task ShowLoading(bool loading = true) {
            Browser.ShowLoading(loading);
        }

        public List<string> getHistoryUris()
        {
            return Browser.getHistoryUris();
        }

        public void Dispose() {

        }
    }
}
