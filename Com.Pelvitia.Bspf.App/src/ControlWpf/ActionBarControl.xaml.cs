/*
 * Runs the top action bar of the main window: navigation buttons, the main menu, login and
 * connection status, and a debug submenu. The constructor wires the XAML parts, and Initialize
 * must then be called with the main window, because every context, service and browser property
 * reads through that window. Tab changes and document-completed notifications both go to
 * UpdateActionbarStatus, which recomputes button states from the selected browser. Login changes
 * rebuild menu visibility on the UI thread. Menu handlers mostly hand off to the main window, the
 * main context's web view manager or content reload logic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Com.Velvitia.Tools.Bspf.App.Service;
using Com.Pelvitia.Bspf.Lib;
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Cordova;
using Com.Pelvitia.Bspf.Lib.Logic;
using Com.Pelvitia.Bspf.Lib.Persistence;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.App.Util;
using Com.Pelvitia.Bspf.Lib.ControlWpf;
using Com.Pelvitia.Bspf.Lib.Control;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Resource;
using Com.Pelvitia.Bspf.Lib.Resource.Resources;
using Com.Pelvitia.Bspf.Lib.Util;
using CDef = Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using log4net;

namespace Com.Pelvitia.Bspf.App.ControlWpf
{
	/// <summary>
	/// Interaction logic for ActionBarControl.xaml
	/// </summary>
	public partial class ActionBarControl : UserControl
	{

		private static readonly ILog Logger = LogManager.GetLogger(typeof(ActionBarControl));
		
		/// <summary>
		/// Null until Initialize runs; the three properties below dereference it, so handlers using
		/// them must not fire earlier.
		/// </summary>
		private MainWindow MainWindow;
		private AppBspfService Service { get { return MainWindow.Service; } }
		private IBspfContext ContextMain { get { return MainWindow.ContextMain; } }
		private IBspfWebBrowser SelectedWebBrowser { get { return MainWindow.tabControl.SelectedBrowser; } }

		public static Boolean isProcessUpperLimitChecked { get; set; }

		/** 移動先入力テキストボックス入力の履歴 */
		private string _prevMoveTo = "410";

		/// <summary>
		/// コンストラクター
		/// </summary>
		public ActionBarControl()
		{
            // Login status stays collapsed until ProcessLoginStateChanged reports a login.
            this.InitializeComponent();

            // 未ログイン時にはステータスを非表示にする
            loginStatus.Visibility = Visibility.Collapsed;


			if (ApplicationUtil.IsDebugMode)
			{
				this.miDebug.Visibility = Visibility.Visible;
			}
			// The develop mode level is appended to the debug header whether or not the debug menu
			// is shown.
			this.miDebug.Header += " mode " + Pelvitia.Bspf.Properties.Settings.Default.DevelopModeLevel;


			// 通信圏状態アイコンのクリックイベント。（通信確認デーモンエンジン一時停止・再開）
			this.connectionStatus.IconClick += async (s, e) => {
				// Clicking the connection icon asks the main context to re-evaluate
				// connectability; a null context is skipped.
				var context = ContextMain;
				if (context != null) await context.UpdateConnectability();
			};
		}

		/// <summary>
		/// 初期化処理
		/// </summary>
		internal void Initialize(MainWindow mainWindow)
		{
			this.MainWindow = mainWindow;
			// Connection daemon updates feed the status icon directly, and tab switches refresh
			// the button states.
			this.Service.ConnectionCheckDaemon.ConnectionStatusUpdated += connectionStatus.ProcessConnectionStatusUpdated;
			this.MainWindow.tabControl.TabControl.SelectionChanged += ProcessTabSelectionChanged;
		}

		/** ログイン・ログアウト時の処理 */
		public void ProcessLoginStateChanged(object sender, EventArgs e)
		{
			// The login status control is updated first. The remaining visibility and text changes
			// go through Dispatcher.Invoke so this handler can be raised from a non-UI thread.
			this.loginStatus.ProcessLoginStatusUpdated(this.ContextMain, e);

			this.Dispatcher.Invoke(() =>
			{
				MenuItem[] ls = { miDownloadHistory, miPassword, miSearchLocal, miSearchServer, miUserName };
				// Login decides the base visibility of the five items. The tenant checks below can
				// only collapse an item that is visible, never reveal one.
				foreach (MenuItem menu in ls) { menu.Visibility = (ContextMain.LoginInfo.IsLoggedIn ? Visibility.Visible : Visibility.Collapsed); }
				this.miExit.Visibility = Visibility.Visible;	// そもそもmenu上でログイン状態はチェックしているので常時表示でよい
				if (ContextMain.LoginInfo.TenantServerSetting != null)
				{
					if (miUserName.Visibility == Visibility.Visible && !ContextMain.LoginInfo.TenantServerSetting.IsMenuControlLoginUsername) miUserName.Visibility = Visibility.Collapsed;
					if (miSearchServer.Visibility == Visibility.Visible && !ContextMain.LoginInfo.TenantServerSetting.IsMenuControlContentSearch) miSearchServer.Visibility = Visibility.Collapsed;
					if (miSearchLocal.Visibility == Visibility.Visible && !ContextMain.LoginInfo.TenantServerSetting.IsMenuControlAlreadyDownloadedContents) miSearchLocal.Visibility = Visibility.Collapsed;
					if (miDownloadHistory.Visibility == Visibility.Visible && !ContextMain.LoginInfo.TenantServerSetting.IsMenuControlDownloadHistory) miDownloadHistory.Visibility = Visibility.Collapsed;
					if (miExit.Visibility == Visibility.Visible && !ContextMain.LoginInfo.TenantServerSetting.IsMenuControlEnd) miExit.Visibility = Visibility.Collapsed;
				}
				// ユーザ名表示
				var user = ContextMain.LoginInfo.User;
				// Produces prefix, user name, a space and suffix; with no user the name part is
				// empty, leaving only the honorifics.
				this.txtUserName.Text = string.Format("{0}{1} {2}",
					Lib.Resource.Resources.ControlResources.Label_Honorific_Prefix,
					user == null ? string.Empty : user.Name,
					Lib.Resource.Resources.ControlResources.Label_Honorific_Suffix);
			});
		}


		//================================================== Event Process ==================================================

		/** タブ選択変更時の処理 */
		private void ProcessTabSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateActionbarStatus();
		}

		/** ブラウザのドキュメント読み込み完了時の処理 */
		public void ProcessBrowserDocumentCompleted()
		{
			UpdateActionbarStatus();
		}

		/** アクションバーの表示状態を更新する */
		public void UpdateActionbarStatus()
		{
			var wb = this.SelectedWebBrowser;
			if (wb == null) return;

			// Reference comparison: only the main context's tab gets the menu, and other tabs keep
			// Back enabled even without history.
			var isMainContext = wb.Context == ContextMain;
			var url = wb.Url;
			this.menu.Visibility = isMainContext ? Visibility.Visible : Visibility.Collapsed;
			// On a non-main tab with no history, Back still works because btnBack_Click then
			// offers to close the tab.
			this.btnBack.IsEnabled = wb.CanGoBack || !isMainContext;
			this.btnForward.IsEnabled = wb.CanGoForward;
			// Reload is disabled on local native pages.
			this.btnReload.IsEnabled = !PathUtil.IsLocalNativePage(url);
		}

		//================================================== Windows Menu Process ==================================================

		/** "終了"メニュー */
		private void miExit_Click(object sender, RoutedEventArgs e)
		{
			this.MainWindow.Close();
		}
		/** "設定"メニュー */
		private void miSetting_Click(object sender, RoutedEventArgs e)
		{
			// Shared by two menu items: the setting item opens tab 0 and any other sender opens
			// tab 1.
			var selectedTab = (sender == this.miSetting) ? 0 : 1;
			this.MainWindow.OpenSettingWindow(selectedTab);
		}


		/** "新規タブボタン" ボタン */
		private void btnNewTab_Click(object sender, RoutedEventArgs e)
		{
			// Context creation and top-page loading run on a thread-pool thread so the click
			// returns at once.
			Task.Run(() =>
			{
				var context = Service.CreateContext(null, null);
				context.WebViewManager.LoadTopPage(true); //newで初期化されるときはContentも何も持っていない為、トップページを読み込む

				// Tab selection must happen on the UI thread, so it is marshalled through the
				// Dispatcher; the last tab item is selected.
				this.Dispatcher.Invoke(() => { MainWindow.tabControl.TabControl.SelectedIndex = MainWindow.tabControl.TabControl.Items.Count - 1; });
			});
		}

		private void btnKeyboard_Click(object sender, RoutedEventArgs e)
		{
			VirtualKeyboardUtil.ToggleVirtualKeyboard();
		}

		//================================================== WebBrowser Navigation Process ==================================================
		private void btnReload_Click(object sender, RoutedEventArgs e)
		{
			var wb = this.SelectedWebBrowser;
			// Clicks during loading are ignored.
			if (wb == null || !wb.IsLoadCompleted) return;

			//selectedBrowserがローカルページかどうかの判定が無いため追加
			var isLocalServerPage = PathUtil.IsLocalServerPage(wb.Context.WebViewManager.Url.OriginalString);

			//Contentがnullのケースとローカルサーバーのページであるかどうかで判定し挙動を切り替えることにした
			var isContentNull = wb.Context.WebViewManager.CurrentContent == null;

			// Only local-server pages while online can take the folder recalculation path;
			// everything else does a plain browser reload.
			if (isLocalServerPage && wb.Context.IsOnline)
			{
				//Contentがnullの場合はローカルサーバでの作業なので挙動を分ける必要がある
				if (isContentNull)
				{
					//Folderの解析
					var contentFileSystem = wb.Context.ContentFileSystemManager.GetAvailableFileSystemCacheByUrl(wb.Context.WebViewManager.Url);
					// The cached file system for the current URL gives the folder being shown;
					// without a cache entry the folder is null and all three flags are false.
					var folder = contentFileSystem == null ? null : contentFileSystem.Content;
					var isTopPageFolder = folder != null && folder.ContentTypeAsContentType == CDef.ContentType.TopPage;
					var isNewArrivalFolder = folder != null && folder.ContentTypeAsContentType == CDef.ContentType.NewArrivalList;
					var isNormalFolder = folder != null && folder.ContentTypeAsContentType == CDef.ContentType.Folder;


					// Top page, new-arrival list and ordinary folders are recomputed by
					// btnReload_ClickAfterLogic instead of reloaded; other content types fall
					// through to Reload.
					if (isContentNull && (isTopPageFolder || isNewArrivalFolder || isNormalFolder))
					{
						btnReload_ClickAfterLogic(wb, folder);
						return;
					}
				}

				// 以下、 リロードボタンクリック処理
				wb.Reload();
			} else
			{
				// 以下、 リロードボタンクリック処理
				wb.Reload();
			}
		}

		/// <summary>
		/// Disables the reload button and recomputes the folder through ContentReloadLogic. For
		/// new-arrival and normal folders it then looks the folder up again in the content cache
		/// and navigates to it. The button is not re-enabled here; UpdateActionbarStatus sets it
		/// again on the next tab change or document completion.
		/// </summary>
		private async void btnReload_ClickAfterLogic(IBspfWebBrowser wb, Content folder)
		{
			Logger.Debug("conditional get : " + folder.ContentUuid);
			// The content ID is kept so the folder UUID can be rebuilt after the reload for the
			// cache lookup below.
			var contentId = folder.ContentId;
			var isTopPageFolder = folder.ContentTypeAsContentType == CDef.ContentType.TopPage;
			var isNewArrivalFolder = folder.ContentTypeAsContentType == CDef.ContentType.NewArrivalList;
			var isNormalFolder = folder.ContentTypeAsContentType == CDef.ContentType.Folder;

			//TOPページ ならリロードボタンを押されたときにTOPページを再計算しフォルダをリロード
			if (isTopPageFolder)
			{
				btnReload.IsEnabled = false;
				// The top page path has no try block and no navigation afterwards.
				await new ContentReloadLogic(wb.Context).ReloadTopPage();
			}
			//新着情報リスト ならリロードボタンを押されたときに新着情報リストを再計算しフォルダをリロード
			else if (isNewArrivalFolder || isNormalFolder)
			{
				//通常フォルダ と 新着一覧フォルダ の処理をそのままreload処理fileにすると長くなるため、分割
				if (isNewArrivalFolder)
				{
					try
					{
						btnReload.IsEnabled = false;
						await new ContentReloadLogic(wb.Context).ReloadNewArrivals();
					}
					catch (Exception ex)
					{
						Logger.Warn("Unexpected error has occurred in Toppage updating process.", ex);
					}
				}
				//先に同一処理ができる元処置を書いていたので、それをそのまま使用
				else if (isNormalFolder)
				{
					try
					{
						btnReload.IsEnabled = false;
						var content = await new ContentReloadLogic(wb.Context).ReloadFolder(folder);
					}
					catch (Exception ex)
					{
						Logger.Warn("Downloading folder failed.", ex);
					}
					finally
					{
						// The loading indicator is hidden for normal folders whether the reload
						// succeeded or threw.
						wb.Context.WebViewManager.ShowLoading(false);
					}
				}
				
				// Runs after either branch, even if its reload threw and was logged. If nothing
				// matches in the cache, the page is built with null content.
				var folderUuid = Lib.Util.ContentUtil.GetUuidOfFolder(contentId);
				var cache = wb.Context.PersistenceManager.ContentCacheManager;
				var content2 = cache.SearchFromAvailable(new Content() { ContentUuid = folderUuid },
					wb.Context.LoginInfo, wb.Context.Server.Id).FirstOrDefault();
				await wb.Context.WebViewManager.MoveTo(new WebPageDto(wb.Context) { Content = content2 }, isHideLoadingOnCompleted: false);
			}
		}


		/// <summary>
		/// With history, goes back one step. Without it, any tab but the first asks for
		/// confirmation and then closes; the first tab does nothing.
		/// </summary>
		private void btnBack_Click(object sender, RoutedEventArgs e)
		{
			var wb = this.SelectedWebBrowser;
			if (wb == null || !wb.IsLoadCompleted) return;

			// 戻り可能な履歴がある場合はプレイヤー階層内Backを実施
			if (wb.CanGoBack)
			{
				wb.GoBack();
				UpdateActionbarStatus();
			} else
			{
				// 新規タブ非活動状態ならば、本戻るに値する履歴がない場合はメッセージ出してタブを閉じる
				if (MainWindow.tabControl.TabControl.SelectedIndex != 0)
				{
					if (MessageBox.Show(MessageResources.Confirm_Tab_Delete, ControlResources.Label_Confirm, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
					{
						MainWindow.tabControl.RemoveTabByContext(wb.Context);
					}
				}

			}
		}
		private void btnForward_Click(object sender, RoutedEventArgs e)
		{
			var wb = this.SelectedWebBrowser;
			if (wb == null || !wb.IsLoadCompleted) return;
			wb.GoForward();
			UpdateActionbarStatus();
		}

		// ========================= Dialog open from menu =========================
		/** "トップページ"メニュー */
		private async void miToppage_Click(object sender, RoutedEventArgs e)
		{
			// Always acts on the main context, whichever tab is selected, and refuses while that
			// context is still loading.
			var wvm = this.Service.ContextMain.WebViewManager;
			if (!wvm.IsLoadCompleted)
			{
				MessageBox.Show(MessageResources.Warn_Cannot_Process);
				return;
			}

			await wvm.LoadTopPage(isHideLoadingOnCompleted: true);
		}
		/** "登録済み一覧"メニュー */
		private void miSearchLocal_Click(object sender, RoutedEventArgs e)
		{
			this.MainWindow.OpenNativeView("downloadedContentList.html");
		}
		/** "ダウンロード履歴"メニュー */
		private void miDownloadHistory_Click(object sender, RoutedEventArgs e)
		{
			this.MainWindow.OpenNativeView("batchDownloadList.html");
		}
		/** "ダウンロード状態一覧"メニュー */
		private void miDownloadDetail_Click(object sender, RoutedEventArgs e)
		{
			this.MainWindow.OpenNativeView("downloadingStateList.html");
		}
		/** "コンテンツタグの表示"メニュー */
		private void miContentAssign_Click(object sender, RoutedEventArgs e)
		{
			this.MainWindow.OpenNativeView("contentAssignList.html");
		}
		/** "オンラインコンテンツ"メニュー */
		private void miSearchServer_Click(object sender, RoutedEventArgs e)
		{
			var server = ContextMain.Server;
			if (server == null) return;

			// Both this check and the one in miPassword_Click read the service-level offline flag.
			// miDownloadAll_Click reads the context's flag instead.
			if (ContextMain.Service.IsOffline)
			{
				MessageBox.Show(MessageResources.Warn_Connection_Required);
				return;
			}

			this.MainWindow.LoadUrl(server.Origin + "/public/search");
		}
		/** "ダウンロード開始"メニュー */
		private void miDownloadAll_Click(object sender, RoutedEventArgs e)
		{
			if (ContextMain.IsOffline)
			{
				MessageBox.Show(MessageResources.Warn_Download_Unavailable_As_Offline);
				return;
			}

			// Even when online this only shows a notice; the download itself is started from the
			// settings window.
			MessageBox.Show("設定画面から実行してください。");
		}
		/** "ユーザ情報"メニュー */
		private void miPassword_Click(object sender, RoutedEventArgs e)
		{
			var server = ContextMain.Server;
			if (server == null) return;
			if (ContextMain.Service.IsOffline)
			{
				MessageBox.Show(MessageResources.Warn_Connection_Required);
				return;
			}
			this.MainWindow.LoadUrl(server.Origin + "/public/account/edit");
		}

		/** "ヘルプ"メニュー */
		private void miHelp_Click(object sender, RoutedEventArgs e)
		{
			System.Diagnostics.Process.Start("http://www.vendor.example/mp/help/index.html");
		}

		/** "特定デバイス情報の取扱について" ボタン */
		private void miPrivacyPolicy_Click(object sender, RoutedEventArgs e)
		{
			System.Diagnostics.Process.Start("http://www.vendor.example/about/compliance/privacy/?ft=privacy");
		}

		//================================================== Process the display action according to window size ==================================================
		private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (MainWindow == null) return;
			// The tab control's right margin equals the menu width plus the new panel width, so
			// tabs do not run under the action bar.
			var left = (int)(this.menu.ActualWidth + e.NewSize.Width);
			this.MainWindow.tabControl.SetTabControlMaigin(0, 0, left, 0);
		}




		//================================================== Debug Menu Process ==================================================
		/// <summary>
		/// "指定URLへ遷移"  ボタン
		/// </summary>
		private async void miMoveTo_Click(object sender, RoutedEventArgs e)
		{
			// The entered text is tried as both a content ID and a code, and it is remembered as
			// the next default even if loading fails.
			var dialog = new Lib.ControlWpf.InputBoxWindow();
			dialog.InputText = _prevMoveTo;
			dialog.Title = "Input content ID or CODE";
			dialog.Width = 400;
			dialog.Height = 150;
			var ret = dialog.ShowDialog();
			if (ret == true)
			{
				_prevMoveTo = dialog.InputText;
				try
			    {
					var logic = new ContentLoadLogic(ContextMain) { };
					{
						logic.ContentId = _prevMoveTo;
						logic.Code = _prevMoveTo;
					}
					// A null result means the content could not be loaded; exceptions from loading
					// or navigation are caught and shown by message.
					var content = await logic.Execute();

					if (content == null)
					{
						MessageBox.Show("ダウンロードに失敗しました。(" + _prevMoveTo + ")");
						return;
					}
					await ContextMain.WebViewManager.MoveTo(new WebPageDto(ContextMain) { Content = content }, isHideLoadingOnCompleted: true);
				}
				catch (Exception ex)
				{
					MessageBox.Show("起動に失敗しました。(" + ex.Message + ")");
				}
			}
		}

		/// <summary>
		/// "現状"  ボタン
		/// </summary>
		private void miCurrentState_Click(object sender, RoutedEventArgs e)
		{
			// Setting the owner keeps the modal dialog tied to this control's window.
			var stateInfo = new StateInfoWindow(ContextMain) { Owner = Window.GetWindow(this) };
			stateInfo.ShowDialog();
		}
		/// <summary>
		/// "オンラインログイン"  ボタン
		/// </summary>
		private async void miOnlineLogin_Click(object sender, RoutedEventArgs e)
		{
			var server = ContextMain.Server;
			if (server == null) return;
			await ContextMain.WebViewManager.MoveTo(new WebPageDto(ContextMain) { Url = server.UrlOfLogin }, isHideLoadingOnCompleted: true);
		}
		/// <summary>
		/// "オフラインログイン" ボタン
		/// </summary>
		private void miOfflineLogin_Click(object sender, RoutedEventArgs e)
		{
			this.MainWindow.OpenNativeView("login.html");
		}
		/// <summary>
		/// "自動ログイン(ドラドラ)" ボタン
		/// </summary>
		private void miAutoLogin_Click(object sender, RoutedEventArgs e)
		{
			// Auto login only works when the selected browser is a BspfWebView; other browser
			// types are ignored.
			var wb = this.SelectedWebBrowser as BspfWebView;
			if (wb == null) return;
			wb.LoginAuto();
		}

		/// <summary>
		/// "APIｷｰ期限切れ" ボタン
		/// </summary>
		private void miExpireApikey_Click(object sender, RoutedEventArgs e)
		{
			var s = ContextMain.LoginInfo.ServerSetting;
			if (s == null) return;

			// Replaces the key and puts its expiry one minute before now, to exercise the
			// expired-key path.
			s.ApiKey = "_ASDF_";
			s.ApiKeyExpiredAt = DateTime.Now.Subtract(new TimeSpan(0, 1, 0));
			MessageBox.Show(MessageResources.Info_Done);
		}

		/// <summary>
		/// "GC実行" ボタン
		/// </summary>
		private async void miGc_Click(object sender, RoutedEventArgs e)
		{
			// The collection runs off the UI thread; the completion message appears after it
			// finishes.
			await Task.Run(() => { GC.Collect(); });
			MessageBox.Show(MessageResources.Info_Done);
		}

		/// <summary>
		/// "appdataを開く" ボタン
		/// </summary>
		private void miOpenAppdata_Click(object sender, RoutedEventArgs e)
		{
			new System.Diagnostics.Process()
			{
				StartInfo = { Verb = "open", FileName = Service.ContextMain.Settings.LocalFilesDirRoot }
			}.Start();
		}

		/// <summary>
		/// "オフラインチェック" ボタン
		/// </summary>
		private void miOfflineMode_Checked(object sender, RoutedEventArgs e)
		{
			ContextMain.Settings.IsOffline = miOfflineMode.IsChecked;
			// The offline setting is written first so the connectability update sees the new
			// value.
			ContextMain.Service.UpdateConnectability(true);
		}

		/// <summary>
		/// "アップデート実行" ボタン
		/// </summary>
		private void miProcessUpdatable_Click(object sender, RoutedEventArgs e)
		{
			string url = ContextMain.Settings.UrlBaseModuleUpdateServer;
			var logic = new SelfUpdatingLogic(ContextMain, url, "", 30000);

			var args = new List<string>();
			args.Add(System.Diagnostics.Process.GetCurrentProcess().Id.ToString());
			args.Add("C:\\tmp\\a.txt");
			args.Add(url + "/dummy");
			var arg = "";
			// Quotes each argument and joins them with spaces; for process ID 1234 the result
			// begins "1234" followed by the quoted path and the quoted URL.
			args.ForEach(s =>
			{
				if (arg.Length > 0)
				{
					arg += " \"" + s + "\"";
				} else
				{
					arg = "\"" + s + "\"";
				}
			});
			var info = new SelfUpdateInfoDto(arg, "dummy.version");
			// The message is handled by whatever listens for update-available notices on the
			// service.
			ContextMain.Service.SendBspfMessage(new BspfMessageArgs(ContextMain, BspfMessageArgs.MSG_UPDATE_AVAILABLE, info));
		}

		/// <summary>
		/// "同時利用上限エラー" ボタン
		/// </summary>
		private void miProcessUpperLimit_Checked(object sender, RoutedEventArgs e)
		{
			// The setting changes right away; the message only confirms the new state.
			bool flag = (bool)miProcessUpperLimit.IsChecked;
			ContextMain.Settings.IsUpperLimit = flag;
			MessageBox.Show("Concurrent user upper limit error (429) is occurred : " + flag);
		}
		/// <summary>
		/// "ブラウザヒストリクリア" ボタン
		/// </summary>
		private void miClearHistory_Click(object sender, RoutedEventArgs e)
		{
			ContextMain.WebViewManager.ClearHistory();
		}

		private void miDebug_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			// The check mark is synced from settings each time the submenu opens, so changes made
			// elsewhere show up.
			this.miOfflineMode.IsChecked = ContextMain.Settings.IsOffline;
		}
	}

}
