/*
 * Hosts the desktop app's main window. It owns the AppBspfService, routes the service's
 * BspfMessage events to handlers, and keeps the action bar and tab control in step with login
 * state. On load it starts the local web server. If no server URL is registered it sends the user
 * to settings; otherwise it runs cache cleanup alongside a connectivity check and then loads the
 * main context's top page. Application arguments go through ExecuteActionArgument, and before
 * login finishes at most one is parked in LoginArgumentList and replayed by
 * ProcessAfterFinishLogin. Closing confirms exit, saves settings, sends a logout request with a
 * short wait, then cleans up and disposes the service and tray icon.
 */
using log4net;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.ComponentModel;
using Com.Pelvitia.Bspf.Lib;
using Com.Pelvitia.Bspf.Lib.Cordova;
using Com.Pelvitia.Bspf.Lib.Control;
using Com.Pelvitia.Bspf.Lib.Util;
using Com.Pelvitia.Bspf.App.Util;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Logic;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Exceptions;
using Com.Pelvitia.Bspf.Lib.ControlWpf.Setting;
using Com.Pelvitia.Bspf.App.ControlWpf;
using Com.Pelvitia.Bspf.Lib.Resource.Resources;
using Com.Pelvitia.Bspf.Properties;
using System.Diagnostics;
using Com.Velvitia.Tools.Bspf.App.Service;
using System.Collections.Generic;
using Com.Pelvitia.Bspf.Lib.Cms;
using MessageBox = System.Windows.MessageBox;

namespace Com.Pelvitia.Bspf.App
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Built in the constructor. Every context, the web server and the message event used in
        /// this window come from it.
        /// </summary>
        internal readonly AppBspfService Service;

        private static readonly ILog Logger = LogManager.GetLogger(typeof(MainWindow));

        // 各コンポーネント
        private readonly BspfNotifyIcon Notification;
        /// <summary>
        /// Non-null only while the setting dialog is open. OpenSettingWindow uses it to raise the
        /// existing dialog instead of opening a second one.
        /// </summary>
        private SettingWindow settingWin;

        /// <summary>
        /// Active Users API Key 更新時、キャンセルして画面を更新しないようにするための変数
        /// </summary>
        private bool _apikeyUpdatingCancelled = false;

        /// <summary>
        /// Active Users API Key 更新中かどうか
        /// </summary>
        private bool _apikeyUpdatingProcessing = false;

        /// <summary>
        /// ログイン完了後に実行するアプリケーション引数
        /// </summary>
        private readonly IList<ApplicationArgument> LoginArgumentList = new List<ApplicationArgument>();


        #region Public Properties

        /// <summary>
        /// メインウィンドウのコンテキストを取得する
        /// </summary>
        public IBspfContext ContextMain { get { return Service.ContextMain; } }

        /// <summary>
        /// 終了確認実行フラグ
        /// </summary>
        public bool IsConfirmExitting { get; set; }

        #endregion Public Properties

        #region Constructors
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // Read from saved settings at startup. The update and too-many-requests paths set it
            // to false before closing, so Window_Closing skips the exit prompt.
            this.IsConfirmExitting = Settings.Default.IsConfirmExitting;

            ControlUtil.AdjustScreen(this);
            AppBspfService.RootView = this;
            Service = new AppBspfService();
            // Logout transitions reach the action bar through this handler. The logged-in refresh
            // comes later from ProcessAfterFinishLogin.
            Service.ContextMain.LoginStatusChanged += this.ProcessLoginStateChanged;

            // 通知初期化
            Notification = new BspfNotifyIcon
            {
                BspfService = Service
            };
            // Clicking the update message opens the downloaded-content list only once the whole
            // login sequence has finished; before that the click does nothing.
            Notification.UpdateMesageClick += (sender, args) =>
            {
                // login finished
                if (this.ContextMain.LoginInfo.IsAllLoginProcessFinished)
                {
                    this.OpenNativeView("downloadedContentList.html");
                }
            };
            Notification.NotifyIcon.Click += (o, s) => { this.Activate(); };

            // アクションバー初期化
            actionBar.Initialize(this);
            // Called once with null event args, so the action bar starts in its logged-out state
            // when the context is not logged in yet.
            ProcessLoginStateChanged(this, null);
        }

        /// <summary>
        /// ログイン状態が変化した際の処理を行う
        /// </summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">none use</param>
        private void ProcessLoginStateChanged(object sender, EventArgs e)
        {
            // Only the logged-out transition is handled here. The logged-in state is pushed to the
            // action bar by ProcessAfterFinishLogin after the full login sequence.
            if (!this.ContextMain.LoginInfo.IsLoggedIn)
            {
                actionBar.ProcessLoginStateChanged(sender, e);
            }
        }

        /// <summary>
        /// ログイン完了された際の処理を行う
        /// </summary>
        private void ProcessAfterFinishLogin()
        {
            // A login-finished message that arrives while not logged in leaves any queued argument
            // in place for a later attempt.
            if (!this.ContextMain.LoginInfo.IsLoggedIn)
            {
                // ログイン状態確認
                return;
            }
            List<ApplicationArgument> args = null;
            // Copies and clears under the same lock that ExecuteActionArgument uses when queueing,
            // so each parked argument is replayed once.
            lock (LoginArgumentList)
            {
                args = new List<ApplicationArgument>(LoginArgumentList);
                LoginArgumentList.Clear();
            }
            // The action bar update runs on the UI thread. The arguments then run on a thread-pool
            // task, so this dispatcher call does not wait for them. ExecuteActionArgument marshals
            // its own UI work.
            Dispatcher.Invoke(() =>
            {
                actionBar.ProcessLoginStateChanged(this, new EventArgs());
                Task.Run(() =>
                {
                    args.ForEach(x =>
                    {
                        ExecuteActionArgument(x);
                    });
                });
            });
        }

        /// <summary>
        /// WebBrowserのインスタンスを生成する
        /// </summary>
        /// <returns>生成したインスタンス</returns>
        internal BspfWebView CreateWebBrowser(IBspfContext context)
        {
            // Builds a WinForms-based browser that fills its host. It gets a fixed user agent, a
            // document-completed hook and script-error suppression from the context settings, and
            // is then registered as a new tab titled with the context title.
            BspfWebView browser = new BspfWebView(context)
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                Location = new System.Drawing.Point(0, 0),
                MinimumSize = new System.Drawing.Size(20, 20)
            };
            browser.ChangeUserAgent("Mozilla/5.0 (Windows NT 6.3; WOW64; Trident/7.0; Touch; rv:11.0) like Gecko (MobilePortalApp_Windows8_3.9.0) MSAppHost");
            // Every finished page load in any tab refreshes the action bar.
            browser.DocumentCompleted += this.Browser_DocumentCompleted;

            // 設定の反映
            browser.ScriptErrorsSuppressed = context.Settings.IsSuppressScriptWarnings;

            // The view is added to the tab control only after it is fully configured.
            tabControl.AddWebView(browser, context.Title);
            return browser;
        }

        /// <summary>
        /// ローディング完了した際に実行するイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Browser_DocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            // Called for each tab's browser, not only the selected one.
            actionBar.ProcessBrowserDocumentCompleted();
        }

        /// <summary>
        /// サーバ切り替え要求時の処理
        /// </summary>
        /// <param name="context"></param>
        /// <param name="sv"></param>
        private async void ProcessServerChanged(IBspfContext context, Server sv)
        {
            // キャッシ/Cookieクリア
            context.WebViewManager.ClearHistory();

            // 接続可否判定
            await context.UpdateConnectability();

            // Closing the other tabs is UI work, so it goes through the dispatcher because this
            // async method may resume off the UI thread.
            Dispatcher.Invoke(this.RemoveAllWithoutRoot);

            // トップページ移動
            if (ContextMain.Url != null)
            {
                // Pushes the main context's URL into history before the top page loads, and skips
                // this when the URL is null. The cache clear and the top-page load act on the
                // passed context instead.
                ContextMain.WebViewManager.HistoryManager.Push(ContextMain.Url);
            }
            await context.WebViewManager.LoadTopPage(true);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// 設定画面を表示する
        /// </summary>
        internal void OpenSettingWindow(int type = 0)
        {
            // A second request while the modal dialog is open only brings the existing dialog
            // forward. The requested page type is ignored in that case.
            if (settingWin != null)
            {
                settingWin.Topmost = true;
                settingWin.Activate();
                return;
            }

            try
            {
                // The dialog is bound to the main context, and type picks the page it opens on (0
                // by default).
                settingWin = new SettingWindow();
                settingWin.Initialize(this.Service.ContextMain);
                settingWin.SetOpenPage(type);
                if (ApplicationUtil.IsDebugModeSettingVisible)
                {
                    settingWin.applicationsettingpage.SetDebugComponentsVisibilty(Visibility.Visible);
                }

                // 画面を画面内に表示させる。
                ControlUtil.AdjustScreen(settingWin);

                settingWin.Owner = this;
                // Major version 10 or higher hides the dialog from the taskbar.
                if (Environment.OSVersion.Version.Major >= 10)
                {
                    // Windows 10の場合、タスクバーに表示させない。
                    settingWin.ShowInTaskbar = false;
                }
                // ShowDialog blocks until the dialog closes, so the finally below runs only then.
                settingWin.ShowDialog();
            }
            finally
            {
                // Clears the field after the dialog closes or if construction throws, so the next
                // call creates a fresh window.
                settingWin = null;
            }
        }

        /// <summary>
        /// ネイティブホームを表示する
        /// </summary>
        internal void OpenNativeView(string relPath)
        {
            // The service turns the relative path into a full URL. Navigation always happens in
            // the main context, and the main tab is then selected even if another tab was active.
            var url = this.Service.CreateNativeHtmlUrl(relPath);
            ContextMain.WebViewManager.MoveTo(new WebPageDto(ContextMain) { Url = url }, true);
            tabControl.SelectMain();
        }

        /// <summary>
        /// 指定url先を参照する
        /// </summary>
        /// <param name="url"></param>
        internal void LoadUrl(string url)
        {
            // Same path as OpenNativeView, but the URL is used as given.
            ContextMain.WebViewManager.MoveTo(new WebPageDto(ContextMain) { Url = url }, true);
            tabControl.SelectMain();
        }

        /// <summary>
        /// アプリケーション引数をもとに画面遷移を実行する
        /// </summary>
        /// <param name="arg"></param>
        public async void ExecuteActionArgument(ApplicationArgument arg)
        {
            // Entry point for URI-scheme launches and open-content requests. Being async void,
            // callers cannot await it, so failures after the first await are handled by the
            // catches below.
            Logger.Info("Executing application argument (most pattern is URIScheme). " + arg);
            if (!arg.IsValid)
            {
                Logger.Warn("application argument is invalid, so nothing is done.");
                return;
            }
            // Before login completes, the argument is parked and replayed later. Only one is kept.
            // For example, two launches before login leave just the first in the list and drop the
            // second.
            if (!this.ContextMain.LoginInfo.IsLoggedIn || !this.ContextMain.LoginInfo.IsAllLoginProcessFinished)
            {
                lock (LoginArgumentList)
                {
                    if (LoginArgumentList.Count <= 0)
                    {
                        LoginArgumentList.Add(arg);
                    }
                }
                return;
            }

            // Despite its name, errorProc also runs on success: it switches the selected tab's
            // header to the main view before navigating.
            Action errorProc = this.SelectMain;

            // URL arguments are not shown inside the app. Only absolute http or https URLs are
            // passed to the system's default handler; anything else is logged and ignored.
            if (arg.IsUrl)
            {
                // ウェブページを表示
                Dispatcher.Invoke(errorProc);
                Uri webUri;
                if (!Uri.TryCreate(arg.Url, UriKind.Absolute, out webUri)
                    || (webUri.Scheme != Uri.UriSchemeHttp && webUri.Scheme != Uri.UriSchemeHttps))
                {
                    Logger.Warn("application argument url is not a web page url, so nothing is done.");
                    return;
                }
                System.Diagnostics.Process.Start(webUri.AbsoluteUri);
                return;
            }

            ContentLoadLogic logic = new ContentLoadLogic(this.Service.ContextMain);
            // UserId 0 means the argument is not bound to a user. A non-zero id must match the
            // logged-in user. Arguments queued by ProcessRequestLoginServer carry the previous
            // user's id, so a different user logging in does not get that content.
            if (arg.UserId != 0 && arg.UserId != this.Service.ContextMain.LoginInfo.UserId)
            {
                Logger.Info("login user is different, it will stop the ApplicationArgument execution.");
                return;
            }
            // ContentId takes precedence over Code. If both are blank, the logic receives neither.
            if (!String.IsNullOrWhiteSpace(arg.ContentId))
            {
                logic.ContentId = arg.ContentId;
            }
            else if (!String.IsNullOrWhiteSpace(arg.Code))
            {
                logic.Code = arg.Code;
            }

            // 各種エラーの表示可否は明示的に行われた場合に表示する。
            // （デスクトップのショートカットから実行した場合、エラーが出力されるのはユーザ体験として良くない。）
            bool isShowErrorMessageError = true;
            // ContentApi arguments (from ProcessOpenContent) suppress the message boxes in every
            // failure branch below, though logging still happens.
            if (arg.ArgumentType == ApplicationArgument.ArgumentTypeValue.ContentApi)
            {
                isShowErrorMessageError = false;
            }

            try
            {
                Content content = await logic.Execute();
                WebPageDto page = null;
                // A null result counts as not found. The warning is shown unless suppressed, and
                // no navigation happens.
                if (content == null)
                {
                    Dispatcher.Invoke(errorProc);
                    if (isShowErrorMessageError)
                    {
                        MessageBox.Show(MessageResources.Warn_Content_Not_Found);
                    }
                    return;
                }

                // The tab header switch is awaited so it completes before the page is built and
                // navigation starts.
                await this.Dispatcher.InvokeAsync(errorProc);

                page = new WebPageDto(this.Service.ContextMain)
                {
                    Content = content
                };
                // ContentApi pages open in a new tab. The next assignment sets IsContentApi again
                // from the same condition, so it ends up true only for ContentApi.
                if (arg.ArgumentType == ApplicationArgument.ArgumentTypeValue.ContentApi)
                {
                    page.IsNewTab = true;
                    page.IsContentApi = true;
                }
                page.IsContentApi = (arg.ArgumentType == ApplicationArgument.ArgumentTypeValue.ContentApi);

                await this.Service.ContextMain.WebViewManager.MoveTo(page, true);

                // A URL-link content opened through ContentApi selects tab index 0 after
                // navigation.
                if (page.IsContentApi && content.ContentTypeAsContentType == ContentType.URLLink)
                {
                    // URLリンクの場合はアプリケーション引数で開いた場合で新規タブでは開かない仕様のため、
                    // メインタブに戻る。
                    this.tabControl.TabControl.SelectedIndex = 0;
                }
            }
            catch (BspfAlreadyProcessingException)
            {
                // Raised when another content load is already running.
                Logger.Warn("Failed to executing application argument as already loading.");
                if (isShowErrorMessageError)
                {
                    MessageBox.Show(MessageResources.Warn_Content_Already_Loading);
                }
                Dispatcher.Invoke(errorProc);
            }
            catch(BspfWebException e)
            {
                Logger.Warn("Failed to executing application argument as BspfWebException.", e);
                if (isShowErrorMessageError)
                {
                    MessageBox.Show(MessageResources.Warn_Content_Not_Found);
                }
                Dispatcher.Invoke(errorProc);
                Dispatcher.Invoke(errorProc);
            }
            catch(System.IO.IOException e)
            {
                // For IOException, errorProc runs only when messages are shown.
                Logger.Warn("Failed to executing application argument as IOException.", e);
                if (isShowErrorMessageError)
                {
                    MessageBox.Show(MessageResources.Warn_Connection_Required);
                    Dispatcher.Invoke(errorProc);
                }
            }
            catch(System.InvalidOperationException e)
            {
                // For InvalidOperationException, both the log entry and errorProc depend on
                // messages being shown.
                if (isShowErrorMessageError)
                {
                    Logger.Warn("Failed to executing application argument as InvalidOperation.", e);
                    MessageBox.Show(MessageResources.Warn_Connection_Required);
                    Dispatcher.Invoke(errorProc);
                }
                return;
            }
            catch(Exception e)
            {
                // Any other failure is logged as an error, and errorProc always runs.
                Logger.Error("Failed to executing application argument as Unknown.", e);
                if (isShowErrorMessageError)
                {
                    MessageBox.Show(MessageResources.Warn_Connection_Required);
                }
                Dispatcher.Invoke(errorProc);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// ウィンドウが初期化される際の処理を行うイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Logger.Info("Window_Loaded.");
            // Subscribes before the server starts and before any await, so messages raised during
            // startup reach OnBspfMessage.
            this.Service.OnBspfMessage += OnBspfMessage;

            // サーバの準備
            this.Service.WebServer.Start();

            // 初回起動時はSettingへ誘導する
            if (String.IsNullOrEmpty(this.Service.Setting.UrlBaseOfServer))
            {
                // First run with a null or empty server URL shows the notice, opens settings and
                // returns. No cleanup or top-page load happens on this launch.
                System.Windows.MessageBox.Show(MessageResources.Info_RegisterServer, MessageResources.Title_Confirm);
                OpenSettingWindow();
                return;
            }

            // ウェブキャッシュ削除
            var cleanupTask = new CleanupLogic(this.ContextMain).Execute();

            // 接続可否判定
            // スタート画面を開くの接続可否判定終了を待機する。
            // 次の処理でgetAssetsが行われるため、並列稼働させると同時に
            // ステータスを更新する際にエラー発生する可能性がある。
            var conn = await this.Service.UpdateConnectability(true);
            // Cleanup was started earlier and is awaited only now, so both it and the
            // connectability check finish before the top page loads. A cleanup failure surfaces
            // here.
            await cleanupTask;
            // The result is only logged. The top page loads whether or not the server is
            // reachable.
            Logger.Info("Cleanup and connection check done, connectable: " + conn);

            // アプリ開始
            await this.Service.ContextMain.WebViewManager.LoadTopPage(true);
        }

        /// <summary>
        /// Bspfメッセージ処理（イベント通知内）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBspfMessage(object sender, BspfMessageArgs e)
        {
            // Messages already marked completed are skipped. Of the cases below, only the server
            // change marks completion.
            if (e.Completed)
            {
                return;
            }
            // Cordova messages are handled before the message id is looked at.
            if (e.IsCordovaMessage)
            {
                this.ProcessCordovaMessage(e);
                return;
            }

            switch (e.MessageId)
            {
                case BspfMessageArgs.MSG_SERVER_CHANGED:
                    Server sv = e.Argument as Server;
                    // ProcessServerChanged is async void and not awaited. Completed is set as soon
                    // as it reaches its first await.
                    ProcessServerChanged(e.Context, sv);
                    e.Completed = true;
                    break;
                case BspfMessageArgs.MSG_LOGIN_FINISHED:
                    // ログイン終了したので
                    ProcessAfterFinishLogin();
                    break;
                case BspfMessageArgs.MSG_CONTEXT_SELECTION:
                    // 選択テナント変更
                    ProcessContextSelection(e.Context);
                    break;
                case BspfMessageArgs.MSG_CONTEXT_DELETION:
                    // テナント削除
                    ProcessContextDeletion(e.Context);
                    break;
                case BspfMessageArgs.MSG_NEW_BROWSER:
                    // 新規ブラウザ起動
                    ProcessNewBrowser(e.Argument as BrowserMessageDto);
                    break;
                case BspfMessageArgs.MSG_NOTIFICATION:
                    // 通知メッセージ
                    ProcessNotification(e.Argument as ToastMessageDto);
                    break;
                case BspfMessageArgs.MSG_SHOW_TOAST:
                case BspfMessageArgs.MSG_SHOW_MESSAGE:
                    // Toast and message requests are both shown as a modal message box with the
                    // argument's text.
                    Dispatcher.Invoke(() =>
                    {
                        System.Windows.MessageBox.Show(e.Argument.ToString());
                    });
                    break;
                case BspfMessageArgs.MSG_UPDATE_AVAILABLE:
                    // アップデート有
                    ProcessUpdateAvailable(e.Argument as Com.Pelvitia.Bspf.Lib.Dto.SelfUpdateInfoDto);
                    break;
                case BspfMessageArgs.MSG_UPDATE_APIKEY:
                    // Active Users API Key 更新要求
                    ProcessApikeyUpdating();
                    break;
                case BspfMessageArgs.MSG_DOWNLOAD_QUEUE_EMPTY:
                    // ダウンロードアイテム無し
                    Notification.ShowDownloadQueueEmptyMessage();
                    break;
                case BspfMessageArgs.MSG_SAVE_SETTING:
                    // 設定保存
                    SaveSetting();
                    break;
                case BspfMessageArgs.MSG_REQUEST_LOGIN_SERVER:
                    // Passes the current content so it reopens after re-login. The NOLOAD variant
                    // below passes nothing.
                    ProcessRequestLoginServer(e.Context.WebViewManager.CurrentContent);
                    break;
                case BspfMessageArgs.MSG_REQUEST_LOGIN_SERVER_NOLOAD:
                    ProcessRequestLoginServer();
                    break;
                case BspfMessageArgs.MSG_OPEN_CONTENT:
                    {
                        // A non-string argument becomes null here.
                        string contentid = e.Argument as string;
                        ProcessOpenContent(contentid);
                        break;
                    }
                case BspfMessageArgs.MSG_LOGIN_USER_TOO_MANY_REQUESTS:
                    ProcessTooManyRequest();
                    break;
                case BspfMessageArgs.MSG_UPDATE_ACTIONBAR_STATUS_REQUEST:
                    // The action bar refresh is UI work, so it is marshalled to the dispatcher.
                    Dispatcher.Invoke(() => this.ProcessUpdateActionBarStatusRequest());
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Cordova用メッセージ処理
        /// </summary>
        /// <param name="e"></param>
        private void ProcessCordovaMessage(BspfMessageArgs e)
        {
            // A missing or non-Cordova argument is ignored.
            BspfCordovaMessageDto dto = e.Argument as BspfCordovaMessageDto;
            if (dto == null)
            {
                return;
            }
            switch (dto.Id)
            {
                // "exit" from the main context closes the window, which goes through
                // Window_Closing and its prompt. From any other context it only removes that
                // context's tab.
                case "exit":
                    if (e.Context == this.ContextMain)
                    {
                        Dispatcher.Invoke(this.Close);
                    }
                    else
                    {
                        Dispatcher.Invoke(() => tabControl.RemoveTabByContext(e.Context));
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 通知処理
        /// </summary>
        /// <param name="dto"></param>
        private void ProcessNotification(ToastMessageDto dto)
        {
            if (dto == null)
            {
                return;
            }
            // The balloon tip is shown on the UI thread with the DTO's length, title and message
            // and an info icon.
            this.Dispatcher.Invoke(() => Notification.ShowBalloonTip(
                dto.Length, dto.Title, dto.Message, ToolTipIcon.Info));
        }

        /// <summary>
        /// 新規ブラウザ要求時の処理
        /// </summary>
        /// <param name="dto"></param>
        private void ProcessNewBrowser(BrowserMessageDto dto)
        {
            if (dto == null)
            {
                return;
            }

            this.Dispatcher.Invoke(() =>
            {
                // New tabs are capped at five. At five or more tabs the user is asked to replace
                // the oldest, and No cancels creation. For example, five tabs and Yes removes the
                // oldest and then adds the new one, leaving five.
                if (tabControl.TabControl.Items.Count >= 5)
                {
                    var result = System.Windows.MessageBox.Show(MessageResources.Confirm_Tab_Replace_New,
                        MessageResources.Title_Confirm, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Yes)
                    {
                        this.tabControl.RemoveTabOldest(false);
                    }
                    else
                    {
                        return;
                    }
                }
                // create session
                Content content = dto.Content;
                // The new context is derived from the selected tab's context and named after the
                // content, or gets a null name when there is no content.
                IBspfContext context = Service.CreateContext(tabControl.SelectedBrowser.Context, content?.ContentName);

                // currentContent settings
                context.WebViewManager.CurrentContent = dto.Content;

                // Navigation is not awaited, so the new tab is selected right away.
                context.WebViewManager.MoveTo(new WebPageDto(context) { Url = dto.Url }, true);
                // Selects the last tab, the newest one.
                tabControl.TabControl.SelectedIndex = tabControl.TabControl.Items.Count - 1;
            });
        }

        /// <summary>
        /// コンテキスト切り替え要求時の処理
        /// </summary>
        /// <param name="context"></param>
        private void ProcessContextSelection(IBspfContext context)
        {
            this.Dispatcher.Invoke(() =>
            {
                tabControl.SelectByContext(context);
            });
        }

        /// <summary>
        /// コンテキスト削除要求時の処理
        /// </summary>
        /// <param name="context"></param>
        private void ProcessContextDeletion(IBspfContext context)
        {
            if (context == null)
            {
                return;
            }
            // The main tab can never be removed this way.
            if (context == this.ContextMain)
            {
                Logger.Warn("Main context (tab) deleting request is detected, so ignore the request.");
                return;
            }
            this.Dispatcher.Invoke(() =>
            {
                tabControl.RemoveTabByContext(context);
            });
        }

        /// <summary>
        /// is called when update module is available.
        /// </summary>
        /// <param name="info"></param>
        private void ProcessUpdateAvailable(Com.Pelvitia.Bspf.Lib.Dto.SelfUpdateInfoDto info)
        {
            if (info == null)
            {
                return;
            }
            Logger.Warn("Update module is available.");
            // Dispatcher.Invoke returns once the async lambda reaches its first await, so the
            // message handler does not wait for the download or updater launch.
            this.Dispatcher.Invoke(async () =>
            {
                var result = MessageBox.Show(MessageResources.Confirm_Update_Start, MessageResources.Title_Confirm, MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
                if (result != MessageBoxResult.Yes)
                {
                    return;
                }
                try
                {
                    // ローディング画面を表示
                    var win = new LoadingWindow();
                    ControlUtil.AdjustScreen(win);
                    win.Owner = this;
                    win.Show();
                    try
                    {
                        // The loading window stays open while the update runs and closes whether
                        // the update succeeds or throws.
                        await info.Execute();
                    }
                    finally
                    {
                        // ローディング画面を閉じる
                        win.Close();
                    }

                    // update用exe へ切り替え
                    ProcessStartInfo pro = new ProcessStartInfo(SystemUtil.PathOfUpdateApplication.FullName)
                    {
                        // 実行ファイルを起動するための引数を取得
                        Arguments = info.CommandLineArgument,
                    };
                    Logger.Info("Updator is started (" + pro.FileName + " " + pro.Arguments + ")");
                    Process.Start(pro);
                    // Skips the exit prompt. Window_Closing still saves settings, logs out and
                    // cleans up.
                    this.IsConfirmExitting = false;
                    this.Close();
                }
                catch (Exception ex)
                {
                    // Any failure in the update, the path lookup or Process.Start is logged and
                    // reported, and the app stays open.
                    Logger.Warn("Updator starting failed. ("
                        + SystemUtil.PathOfUpdateApplication.FullName + " " + info.CommandLineArgument + ")", ex);
                    MessageBox.Show(MessageResources.Failure_State_Updator_starting_failed);
                }
            });
        }
        /// <summary>
        /// Logs out the current session and moves the main context to the server's login page. If
        /// content is given, it is queued to reopen after re-login. Returns early when no server is
        /// set.
        /// </summary>
        private async void ProcessRequestLoginServer(Content c = null)
        {
            Server sv = this.ContextMain.Server;
            if (sv == null)
            {
                return;
            }
            // The user id is captured before logout, since LogoutTask replaces the login info with
            // the no-login instance.
            int userId = this.ContextMain.LoginInfo.UserId;

            // 接続可否判定
            var conn = await this.ContextMain.UpdateConnectability();
            // Invoke with an async lambda returns the Task, which is awaited, so logout finishes
            // before the login page loads.
            await this.Dispatcher.Invoke(() => this.LogoutTask());

            // CMSカテゴリ一覧画面に戻る
            if (ContextMain.Url != null)
            {
                ContextMain.WebViewManager.HistoryManager.Push(ContextMain.Url);
            }

            // コンテンツIDが渡されている場合、ログイン後にそのコンテンツへ遷移する
            if (c != null)
            {
                // Encodes the content id, its query and the previous user id. For example, content
                // 42, query a=1 and user 7 give a path ending in content/42?a=1;userid=7.
                string arg = "mobilesuite-mp:///content/" + c.ContentId + "?" + c.Query + ";userid=" + userId;
                ApplicationArgument argument = ApplicationArgument.CreateFromUriScheme(arg);
                // Goes into the list that ProcessAfterFinishLogin replays once the new login
                // finishes.
                this.LoginArgumentList.Add(argument);
                Logger.Debug("LoginArgument = " + arg);
            }

            // ログイン画面に進む
            Logger.Debug("UrlOfLogin = " + sv.UrlOfLogin);
            // Navigates to the server's login URL in the main context.
            await this.ContextMain.WebViewManager.MoveTo(
                new WebPageDto(this.ContextMain) { Url = sv.UrlOfLogin }, true);
        }

        /// <summary>
        /// ルート以外のタブをすべて閉じる。
        /// </summary>
        private void RemoveAllWithoutRoot()
        {
            this.tabControl.RemoveAllWithoutRoot();
        }

        /// <summary>
        /// メイン（ウェブビュー）を選択させる
        /// </summary>
        private void SelectMain()
        {
            // Does nothing if the selected browser is not a BspfWebView or has no tab header.
            BspfWebView view = tabControl.SelectedBrowser as BspfWebView;
            if (view != null && view.TabHeader != null)
            {
                view.TabHeader.ShowMain();
            }
        }

        private async Task LogoutTask()
        {
            // Order is: close the other tabs, end the browser session, send the logout request,
            // switch to the no-login state, refresh the action bar, then clear cache and cookies.
            this.tabControl.RemoveAllWithoutRoot();

            this.ContextMain.WebViewManager.Browser.CloseBrowserSession();

            // ログアウトリクエスト送信
            await this.ContextMain.CreateCmsInterface().RequestLogout(LogoutInfoDto.create(this.ContextMain));

            this.ContextMain.ChangeLoginInfo(LoginUserDto.InstanceNoLogin);
            // Called directly so the action bar shows the logged-out state right after the login
            // info changes.
            this.ProcessLoginStateChanged(this, null);

            // キャッシ/Cookieクリア
            this.ContextMain.WebViewManager.ClearHistory();
        }

        /// <summary>
        /// （アプリケーション引数）コンテンツ開く要求に対する処理
        /// </summary>
        /// <param name="contentid"></param>
        private void ProcessOpenContent(string contentid)
        {
            // Built from the content id alone, with no user id or query.
            string arg = "mobilesuite-mp:///content/" + contentid;
            ApplicationArgument argument = ApplicationArgument.CreateFromUriScheme(arg);
            // ContentApi means failures stay silent and the content opens in a new tab.
            argument.ArgumentType = ApplicationArgument.ArgumentTypeValue.ContentApi;
            Logger.Debug("OpenConentArgument = " + arg);
            this.Dispatcher.Invoke(() =>
            {
                ExecuteActionArgument(argument);
            });
        }

        /// <summary>
        /// api limit express
        /// </summary>
        private void ProcessTooManyRequest()
        {
            // Shows the concurrent-user limit warning, then closes the app without the exit
            // prompt.
            Dispatcher.Invoke(async () =>
            {
                MessageBox.Show(
                    MessageResources.msg_warn_concurrent_user_upper_limit,
                    MessageResources.Title_Confirm,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
                this.IsConfirmExitting = false;
                this.Close();
            });
        }

        private void ProcessUpdateActionBarStatusRequest()
        {
            this.actionBar.UpdateActionbarStatus();
        }

        /// <summary>
        /// Two flags control this. Answering No sets the cancelled flag for the rest of the
        /// session, while the processing flag blocks overlapping prompts.
        /// </summary>
        private void ProcessApikeyUpdating()
        {
            // 更新処理中もしくは更新中止が指示された場合は、処理を中止する。
            if (this._apikeyUpdatingCancelled || this._apikeyUpdatingProcessing)
            {
                return;
            }

            this.Dispatcher.Invoke(async () =>
            {
                // Checked again on the UI thread, since a second request can be queued before the
                // first one sets the flag.
                if (this._apikeyUpdatingProcessing)
                {
                    return;
                }
                try
                {
                    this._apikeyUpdatingProcessing = true;
                    var ret = MessageBox.Show(MessageResources.Confirm_Update_Apikey, MessageResources.Title_Confirm, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (ret != MessageBoxResult.Yes)
                    {
                        if (ret == MessageBoxResult.No)
                        {
                            // アプリケーションAOUDの更新実行を行わない場合は、
                            // アプリケーション終了時まで自動更新を行わない。
                            this._apikeyUpdatingCancelled = true;
                        }
                        return;
                    }

                    // When the server is reachable the main context goes to the login page.
                    // Otherwise an error box is shown and nothing else happens.
                    if (await this.ContextMain.Service.UpdateConnectability(false))
                    {
                        await this.ContextMain.WebViewManager.MoveTo(new WebPageDto(this.ContextMain) { Url = this.ContextMain.Server.UrlOfLogin }, true);
                    }
                    else
                    {
                        MessageBox.Show(MessageResources.Failure_Connectibility, MessageResources.Title_Error);
                    }
                }
                finally
                {
                    // Reset in the finally so a failed navigation does not block later requests.
                    this._apikeyUpdatingProcessing = false;
                }
            });
        }

        private void btnClearHistory_Click(object sender, RoutedEventArgs e)
        {
            // Clears only the main context's history.
            this.ContextMain.WebViewManager.ClearHistory();
        }

        /// <summary>
        /// 設定ファイルをセーブする。
        /// </summary>
        private void SaveSetting()
        {
            // Errors are logged and swallowed, so the message handler and Window_Closing carry on.
            try
            {
                Settings.Default.Save();
                Logger.Info("Saving setting done.");
            }
            catch (Exception e)
            {
                Logger.Error("Unexpected error has occurred in saving settings.", e);
            }
        }

        /// <summary>
        /// （イベント）ウィンドウ終了時の処理
        /// </summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private async void Window_Closing(object sender, CancelEventArgs e)
        {
            // 終了確認
            if (this.IsConfirmExitting)
            {
                var ret = MessageBox.Show(MessageResources.Confirm_Exit, MessageResources.Title_Confirm, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (ret != MessageBoxResult.Yes)
                {
                    // Cancelling stops the close, and nothing below runs.
                    e.Cancel = true;
                    return;
                }
            }

            // Settings are saved before the logout request and cleanup.
            SaveSetting();

            // ログアウトリクエスト送信
            var task = this.ContextMain.CreateCmsInterface().RequestLogout(LogoutInfoDto.create(this.ContextMain));
            // RequestLogout may return null. Otherwise it waits at most 300 ms and proceeds
            // whether or not the request completed.
            if (task != null)
            {
                //渡した時間だけ完了まで待つ
                task.Wait(TimeSpan.FromMilliseconds(300));
            }

            // リソース開放
            try
            {
                Logger.Info("Cleanup start.");
                // The tray icon is hidden first so it does not linger while cleanup runs.
                this.Notification.NotifyIcon.Visible = false;
                // Because this handler is async void, the Closing event returns at this await, and
                // the cleanup and disposal below continue afterwards.
                await new CleanupLogic(this.ContextMain).Execute();
                Logger.Info("Cleanup done.");
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error has occurred in cleanup.", ex);
            }
            try
            {
                // Disposal has its own try, so a cleanup failure does not skip it.
                this.Service.Dispose();
                this.Notification.Dispose();
                Logger.Info("Disposing resources done.");

            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error has occurred in dispose.", ex);
            }
        }

        /// <summary>
        /// （イベント）ウィンドウ終了後の処理
        /// </summary>
        /// <param name="sender">送信元オブジェクト</param>
        /// <param name="e">イベントデータ</param>
        private void Window_Closed(object sender, EventArgs e)
        {
        }

        private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Adds the action bar's width to the panel's new width and truncates to int. For
            // example, 48.6 plus 120 gives 168.
            int left = (int)(actionBar.ActualWidth + e.NewSize.Width);

            // The sum is passed as the third of four margin values, with the other three at zero.
            tabControl.SetTabControlMaigin(0, 0, left, 0);
        }
        #endregion Private Methods
    }
}
