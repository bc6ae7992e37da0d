/*
 * Extends ICordovaWebBrowser with browser operations: navigation and history, reload and forced
 * reload, a loading indicator, document and media viewers, cookie access, session closing and a
 * settable secure local storage plugin. Implementations also expose an IBspfContext and a
 * BspfCookieManager.
 */
using Com.Pelvitia.Bspf.Lib.Cordova.Plugin;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Cordova.Lib;
using System;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System.Collections.Generic;

namespace Com.Pelvitia.Bspf.Lib.Cordova
{
    /// <summary>
    /// ブラウザの役割を果たす装置のインタフェースです。
    /// </summary>
    /// <remarks>
    /// Android端末ではWebViewが、PCの場合は必要に応じてアドオンされた独自実装クラスが実装するインタフェースです。
    /// </remarks>
    public interface IBspfWebBrowser : ICordovaWebBrowser
    {
        IBspfContext Context
        {
            get;
        }

        Uri Url
        {
            get;
        }

        bool CanGoBack { get; }
        bool CanGoForward { get; }

        /// <summary>
        /// Unlike the CanGoBack and CanGoForward properties, these calls perform the move and
        /// report the outcome as a bool.
        /// </summary>
        bool GoBack();
        bool GoForward();

        void ClearHistory();
        void Navigate(string url);
        void Reload();
        bool IsLoadCompleted { get; }

        BspfCookieManager CookieManager { get; }

        void ShowLoading(bool loading = true);

        /// <summary>
        /// Content c defaults to null, so either viewer can be opened with a URL alone.
        /// </summary>
        void OpenDocumentViewer(string url, Content c=null);

        void OpenMediaViewer(string url, Content c=null);

        string GetCookiesHttpOnly(string uri);


        /// <summary>
        /// このサーバセッションで、有効なセッション情報が残っていたらそれを削除します。
        /// サインイン時に呼び出してください。
        /// </summary>
        void CloseBrowserSession();

        /// <summary>
        /// Returns the history as a list of URI strings.
        /// </summary>
        List<string> getHistoryUris();

        void ForceReload();

        /// <summary>
        /// セキュアローカルストレージ用プラグイン
        /// </summary>
        SecureLocalStoragePlugin SlsPlugin { get; set; }
    }
}
