using System;
using System.Windows.Controls;
using System.Windows.Navigation;
using Com.Pelvitia.Bspf.Lib.Cordova;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence;
using mshtml;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System.Windows;
using System.Collections.Generic;
using Com.Pelvitia.Bspf.Lib.Util;
using log4net;
using Com.Pelvitia.Cordova.Lib;
using Content = Com.Pelvitia.Bspf.Lib.Persistence.Entity.Content;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf
{
  /// <summary>
  /// WebBrowser コントロール
  /// </summary>
  [System.Obsolete("WebBrowser コントロールではいろいろな機能が不足しているので、BspfWebView を利用してください。")]
  public partial class BspfWebBrowser : UserControl, IBspfWebBrowser
  {
    private static readonly ILog Logger = LogManager.GetLogger(typeof(BspfWebBrowser));

    /// <summary>
    /// イベント公開オブジェクト
    /// </summary>
    public readonly NativeScriptInterface ScriptInterface;

    public virtual System.Windows.Controls.WebBrowser Browser
    {
      get
      {
        return this.webBrowser;
      }
    }

    public string UserAgent { get; set; }

    public virtual BspfCookieManager CookieManager
    {
      get
      {
        return this.Context.Service.CookieManager;
      }
    }

    public virtual IBspfContext Context { get; protected set; }

    public virtual Com.Pelvitia.Bspf.Lib.Cordova.Plugin.SecureLocalStoragePlugin SlsPlugin { get; set; }

    /// <summary>
    /// コンストラクタ。
    /// </summary>
    public BspfWebBrowser(IBspfContext c = null)
    {
      // The context is stored before the scripting object is built, because
      // CreateObjectForScripting receives it and CookieManager reads Context.Service; with a null
      // context CookieManager throws on access.
      this.Context = c;
      // WebBrowser を初期化
      this.InitializeComponent();

      var webBrowser = this.Browser;

      // ブラウザと C# コードのインターフェース実装
      // C#から JavaScript(JavaScript 側からは window.external で C#コードにアクセス)
      this.ScriptInterface = this.CreateObjectForScripting(c);
      webBrowser.ObjectForScripting = this.ScriptInterface;

      webBrowser.Navigated += this.BrowserNavigated;
      webBrowser.LoadCompleted += this.BrowserLoadCompleted;
      // Navigating resets the native command state, Navigated passes the new URI to the script
      // interface, and LoadCompleted fires Cordova's native-ready signal.
      webBrowser.Navigating += this.BrowserNavigating;
    }

    /// <summary>
    /// Overridable so a subclass can supply its own bridge; the NativeExecution must be attached
    /// before the object is returned, since BrowserNavigating calls ResetAllCommands on it.
    /// </summary>
    protected virtual NativeScriptInterface CreateObjectForScripting(IBspfContext c)
    {
      var scriptIf = new NativeScriptInterface(this, c);

      // Cordova 機能
      var factory = new BspfCommandFactory(scriptIf);
      var ne = new NativeExecution(this, factory);
      scriptIf.NativeExecution = ne;

      return scriptIf;
    }

    public virtual bool IsLoadCompleted
    {
      // Always reports completion, so callers never wait on this control.
      get { return true; }
    }

    public virtual Uri Url { get; set; }

    /// <summary>
    /// InvokeScript
    /// </summary>
    /// <param name="script"></param>
    /// <returns></returns>
    public void ExecScript(string script)
    {
      // Runs the script through the document's execScript function rather than calling a named
      // function.
      this.InvokeScript("execScript", new[] { script });
    }

    /// <summary>
    /// InvokeScript
    /// </summary>
    /// <param name="method"></param>
    /// <param name="args"></param>
    /// <returns></returns>
    public void InvokeScript(String method, object[] args)
    {
      // Synchronous marshal to the UI thread, so callers on worker threads block until the browser
      // call returns; exceptions from the script propagate to the caller.
      this.Dispatcher.Invoke(() =>
        {
          Browser.InvokeScript(method, args);
        });
    }

    /// <summary>
    /// ページを遷移
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    public virtual void Navigate(string url)
    {
      // User-Agent が設定してあったら
      if (String.IsNullOrEmpty(this.UserAgent))
      {
        // An empty or null UserAgent means no extra header; otherwise the header string is
        // "User-Agent: " plus the value, e.g. "User-Agent: MyApp/1".
        this.Browser.Navigate(url);
      }
      else
      {
        this.Browser.Navigate(url, null, null,
          "User-Agent: " + this.UserAgent);
      }
    }

    #region ソフトウェアキーボード

    /// <summary>
    /// 読み込んだドキュメントの INPUT 要素を走査し、種類を判定します。
    /// </summary>
    /// <param name="doc"></param>
    void InitSoftwareKeyboardEvent(object doc)
    {
      // 読み込んだ HTML ドキュメント
      var htmlDocument = doc as HTMLDocument;
      // Non-HTML documents are skipped.
      if (htmlDocument == null) { return; }

      // ドキュメント上のすべての input 要素
      var inputs = htmlDocument.getElementsByTagName("input");
      // The loop only filters input types; it performs no other action on the elements.
      foreach (IHTMLElement input in inputs)
      {
        var itype = input.getAttribute("type", 0);
        // A missing type attribute yields null and is skipped.
        if (itype == null ||
          itype == "submit" ||
          itype == "radio" ||
          itype == "checkbox"
          )
        {
          // type 未指定、SUBMIT、RADIO、 CHECK BOX は処理対象外
          continue;
        }
      }
    }
    #endregion

    /// <summary>
    /// ページをリロードします
    /// </summary>
    /// <returns></returns>
    public void Reload()
    {
      // Refresh(true) bypasses the cache; any failure is swallowed.
      this.Dispatcher.Invoke(() =>
      {
        try
        {
          Browser.Refresh(true);
        }
        catch
        { }
      });
    }

    /// <summary>
    /// ページをリロードします
    /// </summary>
    /// <returns></returns>
    public void Renavigate()
    {
      // Navigates to the current Source again instead of refreshing.
      this.Dispatcher.Invoke(() =>
      {
        try
        {
          // 再度同じページへ移動する
          this.Browser.Navigate(this.Browser.Source);
        }
        catch
        { }
      });
    }

    /// <summary>
    /// 戻る操作が可能かどうか
    /// </summary>
    public bool CanGoBack
    {
      get { return Browser.CanGoBack; }
    }

    /// <summary>
    /// 進む操作が可能かどうか
    /// </summary>
    public bool CanGoForward
    {
      get { return Browser.CanGoForward; }
    }

    /// <summary>
    /// 履歴をクリアします
    /// </summary>
    /// <returns></returns>
    public void ClearHistory()
    {
    }

    public List<string> getHistoryUris()
    {
      return null;
    }

    /// <summary>
    /// 戻ります
    /// </summary>
    /// <returns></returns>
    public bool GoBack()
    {
      this.Dispatcher.Invoke(() =>
      {
        try
        {
          Browser.GoBack();
        }
        catch
        { }
      });

      // Returns true even when there is no history or the call failed, because exceptions are
      // swallowed; check CanGoBack first.
      return true;
    }

    /// <summary>
    /// 進みます
    /// </summary>
    /// <returns></returns>
    public bool GoForward()
    {
      this.Dispatcher.Invoke(() =>
      {
        try
        {
          Browser.GoForward();
        }
        catch
        { }
      });

      // Same as GoBack: the result does not reflect whether navigation happened.
      return true;
    }

    public void ForceReload()
    {
    }

    public void ShowLoading(bool loading = true)
    {
    }

    /// <summary>
    /// ドキュメントビューワー画面に遷移します
    /// </summary>
    /// <param name="url"></param>
    /// <param name="c">未使用</param>
    public void OpenDocumentViewer(String url, Content c = null)
    {
    }

    /// <summary>
    /// メディアビューワー画面に遷移します
    /// </summary>
    /// <param name="url"></param>
    /// <param name="c">未使用</param>
    public void OpenMediaViewer(String url, Content c = null)
    {
    }


    /// <summary>
    /// JSからデータを戻し値を取得する
    /// </summary>
    /// <param name="id"></param>
    /// <param name="data"></param>
    public void PostMessage(string id, object data = null)
    {
      // Cordova 非対応
    }

    /// <summary>
    /// HttpOnly 属性が付いた Cookie の取得(Cordova のプラグイン用)
    /// </summary>
    /// <returns></returns>
    public string GetCookiesHttpOnly(String uri)
    {
      return null;
    }

    /// <summary>
    /// ブラウザを終了
    /// </summary>
    public void CloseBrowserSession()
    {
    }

    /// <summary>
    /// ブラウザの遷移要求イベント
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void BrowserNavigating(object sender, NavigatingCancelEventArgs e)
    {
      // ブラウザ処理時の内容をクリア
      this.ScriptInterface.NativeExecution.ResetAllCommands();
    }

    /// <summary>
    /// ブラウザの読み込み完了イベント
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void BrowserLoadCompleted(object sender, NavigationEventArgs e)
    {
      // INPUT 要素の判定
      this.InitSoftwareKeyboardEvent(Browser.Document);

      // Cordova の JS 用イニシャライザ呼び出し
      string fireDummyNativeReady =
          "if (typeof(cordova) === 'object') {(function(){ "
        + "window.setTimeout(function(){ "
        + " try { "
        + "  cordova.require('cordova/channel').onNativeReady.fire(); "
        + " } catch (e) {} "
        + "},0); })()};";
      // The script only fires when a cordova object exists, and is deferred with setTimeout 0 so
      // Cordova's own loading finishes first; errors on both sides are ignored so a page without
      // Cordova still loads.
      try
      {
        this.ExecScript(fireDummyNativeReady);
      }
      catch (Exception) { }
    }

    /// <summary>
    /// ブラウザの遷移完了イベント
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void BrowserNavigated(object sender, NavigationEventArgs e)
    {
      // Passes the navigated URI to the script interface after each completed navigation.
      this.ScriptInterface.ProcessBrowserNavigated(e.Uri);
    }
  }
}
