/*
 * Handles the plugin action named "menuItem" by parsing its argument string into a menu type and
 * switching on that type. Depending on the type, it moves the web view back or forward, opens one
 * of several app pages, or loads the top page. Pages served by the app's local web server are
 * addressed through UrlOfLocalPage, which builds a loopback URL from the server's port. Failures
 * raised inside the dispatch come back as a BasicActionResponse wrapping the parsed argument
 * rather than being thrown to the caller.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using System.Runtime.Remoting.Messaging;
using System.Runtime.CompilerServices;



using log4net;
using log4net.Repository;
using log4net.Config;
using log4net.Repository.Hierarchy;

using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Util;
using Com.Pelvitia.Bspf.Lib.Dto;


namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Main
{
    public class ActionMenuItemProcessor : AbsActionProcessor
    {

        private static readonly ILog Logger = LogManager.GetLogger(typeof(ActionMenuItemProcessor));

        /// <summary>
        /// These are the values that ExecuteAsync compares the menuType argument against; a value
        /// with no matching case leaves the switch without doing anything and yields a plain
        /// success response.
        /// </summary>
        public const string MENUTYPE_DL_CONTENT_LIST = "DownloadedContentList";
        public const string MENUTYPE_SETTINGS = "Settings";
        public const string MENUTYPE_DL_ALL = "DownloadAll";
        public const string MENUTYPE_TOPPAGE = "TopPage";
        public const string MENUTYPE_SEARCH = "Search";
        public const string MENUTYPE_CLOSE = "Close";
        public const string MENUTYPE_RELOAD = "Reload";
        public const string MENUTYPE_BACK = "Back";
        public const string MENUTYPE_FORWARD = "Forward";
        public const string MENUTYPE_CONTENT_ASSIGN_LIST = "ContentAssignList";
        public const string MENUTYPE_DOWNLOADING_LIST = "DownloadingList";

        /// <summary>
        /// This is the deserialization target for the action's argument, and "menuType" is the key
        /// read from the serialized input.
        /// </summary>
        [DataContract]
        protected class MenuItemArgument
        {
            [DataMember(Name = "menuType")]
            public string MenuType { get; set; }
        }

        public override string Name { get { return "menuItem"; } }

        public async override Task<IActionResponse> ExecuteAsync(string callbackId, string args)
        {
            // Parsing happens before the try block, so a failure here is not turned into a
            // response by the catch clauses below.
            var actArg = PluginUtil.ParseCommandOption<MenuItemArgument>(args);
            var type = actArg.Argument.MenuType;
            Logger.Info("Action menuItem (" + type + ")");

            var webViewManager = this.Context.WebViewManager;
            // A missing WebViewManager counts as not loaded, so Back, Forward and Reload only log
            // a warning instead of dereferencing it.
            var isLoadCompleted = webViewManager != null && webViewManager.IsLoadCompleted;

            try
            {
                switch (type)
                {
                    case MENUTYPE_RELOAD:
                        if (!isLoadCompleted)
                        {
                            Logger.Warn("Menu '" + MENUTYPE_RELOAD + "' is not available before page load is complete.");
                        }
                        break;

                    case MENUTYPE_BACK:
                        if (isLoadCompleted)
                        {
                            // With no history to go back to, the failure is raised as
                            // PageLoadFailureException so the first catch turns it into a
                            // not-found status on the response.
                            if (!this.Context.WebViewManager.CanGoBack)
                            {
                                throw new PageLoadFailureException("Cannot go back", null, (int)ActionResponseStatusCode.STATUS_CODE_FAILED_NOT_FOUND);
                            }
                            this.Context.WebViewManager.GoBack();
                        }
                        else
                        {
                            Logger.Warn("Menu '" + MENUTYPE_BACK + "' is not available before page load is complete.");
                        }
                        break;

                    case MENUTYPE_FORWARD:
                        if (isLoadCompleted)
                        {
                            if (!this.Context.WebViewManager.CanGoForward)
                            {
                                throw new PageLoadFailureException("Cannot go forward", null, (int)ActionResponseStatusCode.STATUS_CODE_FAILED_NOT_FOUND);
                            }
                            this.Context.WebViewManager.GoForward();
                        }
                        else
                        {
                            Logger.Warn("Menu '" + MENUTYPE_FORWARD + "' is not available before page load is complete.");
                        }
                        break;

                    case MENUTYPE_DL_ALL:
                        // The BspfException raised for download-all is not a
                        // PageLoadFailureException, so the general catch builds the response from
                        // it.
                        throw new BspfException("Unsupported", null, 505);

                    case MENUTYPE_DL_CONTENT_LIST:
                        // Local-server pages and the relative html pages are all opened through
                        // MoveTo with the same true flag.
                        await this.Context.WebViewManager.MoveTo(new WebPageDto(this.Context)
                        {
                            Url = this.UrlOfLocalPage("downloadedContentList.html")
                        }, true);
                        break;

                    case MENUTYPE_SETTINGS:
                        await this.Context.WebViewManager.MoveTo(new WebPageDto(this.Context)
                        {
                            Url = "html/pageSettings.html"
                        }, true);
                        break;

                    case MENUTYPE_TOPPAGE:
                        await this.ProcessTopPage();
                        break;

                    case MENUTYPE_SEARCH:
                        await this.Context.WebViewManager.MoveTo(new WebPageDto(this.Context)
                        {
                            Url = "html/pageSearch.html"
                        }, true);
                        break;

                    case MENUTYPE_CONTENT_ASSIGN_LIST:
                        await this.Context.WebViewManager.MoveTo(new WebPageDto(this.Context)
                        {
                            Url = this.UrlOfLocalPage("contentAssignList.html")
                        }, true);
                        break;

                    case MENUTYPE_DOWNLOADING_LIST:
                        await this.Context.WebViewManager.MoveTo(new WebPageDto(this.Context)
                        {
                            Url = this.UrlOfLocalPage("downloadingStateList.html")
                        }, true);
                        break;
                }
                // This is reached for every handled type and for any type with no case, and the
                // response carries the parsed argument.
                return new BasicActionResponse<object>(actArg);
            }
            catch (PageLoadFailureException e)
            {
                // The exception's own response code and message replace the default status, so the
                // caller sees why navigation failed rather than a generic error.
                return new BasicActionResponse<object>(actArg)
                {
                    Status = new ActionResponseStatus()
                    {
                        Code = e.StatusCodeAsResponse,
                        Message = e.Message
                    }
                };
            }
            catch (Exception e)
            {
                // Everything else, including the download-all rejection and any failure from
                // MoveTo or LoadTopPage, is wrapped with the exception itself.
                return new BasicActionResponse<object>(actArg, e);
            }
        }

        /// <summary>
        /// Loads the top page with the same true flag used for the menu page moves.
        /// </summary>
        /// <summary>The app's own page, served by the local web server under /local/.</summary>
        private string UrlOfLocalPage(string page)
        {
            return "http://127.0.0.1:" + this.Context.Service.WebServer.Port + "/local/" + page;
        }

        private async Task ProcessTopPage()
        {
            // The TopPage case awaits this call, so a failure from LoadTopPage reaches the catch
            // blocks in ExecuteAsync.
            await this.Context.WebViewManager.LoadTopPage(true);
        }
    }
}
