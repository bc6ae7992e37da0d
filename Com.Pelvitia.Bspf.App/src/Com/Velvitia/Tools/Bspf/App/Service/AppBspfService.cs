/*
 * Adapts the shared BSPF service for a desktop app. The constructor serves the entry assembly's
 * assets/www folder through the web server under the "local" prefix, and CreateNativeHtmlUrl
 * builds loopback URLs into that prefix. Web view managers get their browser from the static
 * RootView on its UI thread, so RootView must be set before CreateWebViewManager runs. Settings
 * come from the app's default settings object.
 */
using Com.Pelvitia.Bspf.App;
using Com.Pelvitia.Bspf.Lib;
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Cms.Impl;
using System.IO;
using System.Reflection;
using System.Configuration;
using System;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Service;
using Com.Pelvitia.Bspf.Lib.Service.Http;

namespace Com.Velvitia.Tools.Bspf.App.Service
{

   
    class AppBspfService : BspfService
    {


        public readonly ScrambledPathInfo PathLocal;

        protected override IBspfSettings CreateSettingDto()
        {
            return new AppBspfSettingDto();
        }


        public AppBspfService()
        {
            // Resolved next to the running executable, not the working directory, so launching
            // from another folder still finds the assets.
            DirectoryInfo wwwDir = new DirectoryInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location),
                    "assets", "www"));

            PathLocal = new ScrambledPathInfo(wwwDir, "local");
            WebServer.ScrambleManager.Register(PathLocal);
        }


        public String CreateNativeHtmlUrl(string relPath)
        {
            return "http://127.0.0.1:" + WebServer.Port + "/local/" + relPath;
        }


        public static MainWindow RootView;


        public override IWebViewManager CreateWebViewManager(IBspfContext context)
        {
            // Serializes manager creation so concurrent callers don't build browsers at the same
            // time.
            lock (this)
            {
                bool initializing = true;
                // Relies on the base returning a Win8WebViewManagerImpl, since the cast yields
                // null otherwise.
                Win8WebViewManagerImpl man = base.CreateWebViewManager(context) as Win8WebViewManagerImpl;

                RootView.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        var wb = RootView.CreateWebBrowser(context);
                        man.Browser = wb;
                    }
                    finally
                    {
                        // Cleared in finally so the wait loop below ends even if browser creation
                        // throws.
                        initializing = false;
                    }
                });

                // Polls every 10 ms until the UI-thread work has finished.
                while (initializing)
                {
                    System.Threading.Thread.Sleep(10);
                }

                return man;
            }
        }


        internal class AppBspfSettingDto : BspfSettingDto
        {


            public override ApplicationSettingsBase Data { get { return Com.Pelvitia.Bspf.Properties.Settings.Default; } }

            public static String AppLocalFilesDirRoot
            {
                get
                {
                    // Places app files under the user's roaming application data folder.
                    return Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        "pelvitia", "mobileportal");
                }
            }
        }

    }
}
