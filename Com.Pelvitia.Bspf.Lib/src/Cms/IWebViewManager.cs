using System;
using Com.Pelvitia.Bspf.Lib.Cordova;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Com.Pelvitia.Bspf.Lib.Cms
{
    /// <summary>
    /// WebView(IBspfWebBrowser)を管理するためのインターフェースです。
    /// </summary>
    /// <remarks>
    /// このクラスでは、WebViewに直接操作を行い、ページを遷移させることができます。
    /// </remarks>
    public interface IWebViewManager : IDisposable
    {
        /// <summary>
        /// Runs a script statement in the current page.
        /// </summary>
        void CallScript(string statement);
        Content CurrentContent { get; set; }
        /// <summary>
        /// IBspfWebBrowserを設定/取得します。
        /// </summary>
        /// <value>WebViewのもととなるIBspfWebBrowserオブジェクト。</value>
        IBspfWebBrowser Browser { get; set; }
        /// <summary>
        /// Keeps the page history for this view.
        /// </summary>
        WebPageHistoryManager HistoryManager { get; set; }

        /// <summary>
        /// ServerLoginPageへ遷移させ、指定したサーバのログイン画面を表示します。
        /// </summary>
        /// <param name="server">ログイン済みCookieを探索する際に指定するサーバ。</param>
        /// <returns>非同期処理を表すタスク。</returns>
        /// <remarks>
        /// ログイン済みでないときは新規ログインページを、ログイン済みのときはログインページへ遷移します。
        /// </remarks>
        Task MoveToServerLoginPage(Server server=null);

        /// <summary>
        /// 指定したページへ遷移させます。
        /// </summary>
        /// <param name="wdto"></param>
        /// <returns></returns>
        Task MoveTo(WebPageDto wdto, bool isHideLoadingOnCompleted = true);

        /// <summary>
        /// CookieManager上の、サーバセッション情報(JSESSIONID)を取得します。
        /// </summary>
        /// <value>ドメイン名/値を含むJSESSIONID。</value>
        BspfCookieDto SessionCookie { get; }

        /// <summary>
        /// Tells the page that offline mode was switched on or off.
        /// </summary>
        Task NotifyOfflineModeChanged(bool offline);

        /// <summary>
        /// With isHideLoadingOnCompleted (the implementation's historyFlag) false the move to the top page is left out of the history.
        /// </summary>
        Task LoadTopPage(bool isHideLoadingOnCompleted = true);

        void ClearHistory();
        void GoBack();
        void GoForward();
        bool CanGoBack { get; }
        bool CanGoForward { get; }
        bool IsLoadCompleted { get; }
        Uri Url { get; }

        Task ShowMessage(INotificationMessageDto dto);

        Task ShowLoading(bool loading = true);

        /// <summary>
        /// Opens url in the internal viewer, optionally bound to a content, and reports whether it
        /// was opened.
        /// </summary>
        bool OpenInternalViewer(string url, Content c = null);

        /// <summary>
        /// Returns the visited URIs as a list.
        /// </summary>
        List<string> getHistoryUris();
    }
}
