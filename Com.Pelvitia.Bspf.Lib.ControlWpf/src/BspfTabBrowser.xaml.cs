/*
 * Hosts web browser controls in a WPF tab strip. The first web view added becomes the root browser
 * inside wfhMain on the fixed first tab, and each later one is wrapped in a new WindowsFormsHost
 * on a new closable tab. Tabs can be found by their browser's context, selected or removed;
 * removing a tab closes any SLS plugin, drops the context from its manager, navigates to
 * about:blank and disposes the host. Each tab's TabMetaDto records when the tab was last selected,
 * so the least recently used tab can be removed. A running sum of non-root tab widths, updated
 * after layout, decides whether the scroll bar resource is shown; index 0 is assumed throughout to
 * be the root tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms.Integration;
using System.Windows;
using Com.Pelvitia.Bspf.Lib.Control;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Resource.Resources;
using log4net;
using Com.Pelvitia.Bspf.Lib.Cordova;
using System.Windows.Threading;
using Com.Pelvitia.Bspf.Lib.Util;
using Com.Pelvitia.Bspf.Lib.Cms;
using System.Windows.Media.Animation;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf
{
    /// <summary>
    /// BspfTabBrowser.xaml の相互作用ロジック
    /// </summary>
    public partial class BspfTabBrowser : UserControl
    {
        /// <summary>
        /// ログフレームワーク
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(BspfTabBrowser));

        /// <summary>
        /// Set by the first AddWebView call; from then on every added view goes into a new tab
        /// instead of the root host.
        /// </summary>
        private bool HasRootBrowser { get; set; }
        /// <summary>
        /// 表示
        /// </summary>
        /// <returns></returns>
        public IBspfWebBrowser RootBrowser { get { return wfhMain.Child as IBspfWebBrowser; } }

        public TabControl TabControl { get { return tabControl; } }

        /// <summary>
        /// Return displaying IBrowser
        /// If rootBrowser is not set, return null
        /// </summary>
        public IBspfWebBrowser SelectedBrowser
        {
            get
            {
                // Index 0 is always the root tab. Other tabs may hold the browser directly or
                // inside a WindowsFormsHost, which is how AddWebView builds them.
                var index = tabControl.SelectedIndex;
                if (index < 0)
                {
                    // when all tabs are removed
                    return null;
                }

                if (index == 0)
                {
                    // Root browser
                    return RootBrowser;
                }

                var childTab = tabControl.Items[index] as System.Windows.Controls.TabItem;
                var content = childTab.Content;
                var wv = content as IBspfWebBrowser;

                // if Controls.IBrowser
                if (wv != null)
                {
                    return wv;
                }

                // if WindowsFormsHost
                var webViewHost = content as WindowsFormsHost;
                if (webViewHost != null)
                {
                    return webViewHost.Child as IBspfWebBrowser;
                }

                // other cases
                return null;
            }
        }

        /// <summary>
        /// Sum of ActualWidth over every tab except the root. It is added and subtracted in
        /// Loaded-priority dispatcher callbacks so the widths are read after layout, and
        /// ControlScrollBar compares it with the control width.
        /// </summary>
        double TabWidthWithoutRoot = 0;
        /// <summary>
        /// Right margin given to SetTabControlMaigin; it is subtracted from the width available to
        /// tabs in ControlScrollBar.
        /// </summary>
        int TabControlRightMargin = 0;

        /// <summary>
        /// Makes MainTabItem_Click ignore a second click while the first is still awaiting the top
        /// page load.
        /// </summary>
        private volatile bool _mainTabProcessing = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="BspfTabBrowser" /> class.
        /// </summary>
        public BspfTabBrowser()
        {
            InitializeComponent();
            // The root tab gets metadata like every other tab, so selection stamping and
            // RemoveTabOldest also apply to it.
            tabMain.Tag = new TabMetaDto();
        }

        /// <summary>
        /// Remove all tabs without root tab.
        /// </summary>
        public void RemoveAllWithoutRoot()
        {
            // The hit counter skips only the first item, the root tab. The rest are copied to a
            // list first because RemoveTab changes tabControl.Items, which cannot be modified
            // while it is being enumerated.
            var hit = 0;
            var targets = new List<System.Windows.Controls.TabItem>();
            foreach (object item in tabControl.Items)
            {
                if (hit == 0)
                {
                    hit++;
                    continue;
                }
                targets.Add(item as System.Windows.Controls.TabItem);
                hit++;
            }

            foreach (var item in targets)
            {
                // A failure on one tab is logged and the loop goes on with the remaining tabs.
                try
                {
                    RemoveTab(item);
                }
                catch (Exception ex)
                {
                    Logger.Error("Error has occurred in removing tab.", ex);
                }
            }
        }

        /// <summary>
        /// The tab leaves the control first. Its browser is released only when its content is a
        /// WindowsFormsHost whose child is an IBspfWebBrowser; any other tab is just removed.
        /// </summary>
        public void RemoveTab(System.Windows.Controls.TabItem item)
        {
            if (item == null)
            {
                return;
            }

            tabControl.Items.Remove(item);

            // タブからWebViewを取り出して解放する
            var webViewHost = item.Content as WindowsFormsHost;
            if (webViewHost == null)
            {
                return;
            }
            var wv = webViewHost.Child as IBspfWebBrowser;
            if (wv == null)
            {
                return;
            }
            // The plugin's storage is closed and the plugin disposed and cleared before the
            // context is released.
            if (wv.SlsPlugin != null)
            {
                // SLSプラグインが開いていたら閉じてSLSを解放する
                wv.SlsPlugin.CloseSecureLocalStorage();
                wv.SlsPlugin.Dispose();
                wv.SlsPlugin = null;
            }
            try
            {
                // The context is removed from its manager and the view blanked before the host is
                // disposed. An exception here is logged and disposal still goes ahead.
                wv.Context.Service.ContextManager.Remove(wv.Context);
                wv.Navigate("about:blank");
            }
            catch (Exception ex)
            {
                Logger.Error("Error has occurred in disposing context.", ex);
            }
            // Disposing the host also disposes its child, the web view.
            webViewHost.Dispose();


            // The width subtraction is queued at Loaded priority, mirroring the addition in
            // AddWebView, and the scroll bar visibility is then recomputed.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                TabWidthWithoutRoot -= item.ActualWidth;
                ControlScrollBar();
            }), System.Windows.Threading.DispatcherPriority.Loaded, null);
        }
        /// <summary>
        /// Remove the tab by context.
        /// </summary>
        /// <param name="context">the context.</param>
        public void RemoveTabByContext(IBspfContext context)
        {
            var item = FindTabByContext(context);
            RemoveTab(item);
        }
        /// <summary>
        /// Picks the tab with the earliest LastAccessedAt that is strictly before now. The main
        /// tab, matched by Name, is skipped unless withMain is true, and tabs without a TabMetaDto
        /// are ignored. Because the comparison is strict, the earlier tab in order wins a tie: with
        /// stamps 5, 3, 3 the second tab is removed. If no tab qualifies, nothing is removed.
        /// </summary>
        public void RemoveTabOldest(bool withMain = false)
        {
            System.Windows.Controls.TabItem reservedItem = null;
            var targetDate = DateTime.Now;
            foreach (System.Windows.Controls.TabItem item in tabControl.Items)
            {
                // skip Main
                if (!withMain && tabMain.Name == item.Name)
                {
                    continue;
                }

                var dto = item.Tag as TabMetaDto;
                if (dto == null)
                {
                    continue;
                }

                if (dto.LastAccessedAt < targetDate)
                {
                    reservedItem = item;
                    targetDate = dto.LastAccessedAt;
                }
            }

            if (reservedItem != null)
            {
                RemoveTab(reservedItem);
            }
        }

        /// <summary>
        /// Finds the tab by context.
        /// </summary>
        /// <param name="c">the context.</param>
        /// <returns>found item, otherwise null.</returns>
        public System.Windows.Controls.TabItem FindTabByContext(IBspfContext c)
        {
            // Only tabs whose content is a WindowsFormsHost are checked. The first whose browser
            // Context is the same reference as c is returned, since == on an interface compares
            // references.
            foreach (System.Windows.Controls.TabItem item in tabControl.Items)
            {
                var webViewHost = item.Content as WindowsFormsHost;
                if (webViewHost == null)
                {
                    continue;
                }
                var wv = webViewHost.Child as IBspfWebBrowser;
                if (wv != null && wv.Context == c)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Selects the by context.
        /// </summary>
        /// <param name="c">the context.</param>
        /// <returns>true: select item, false: if any item has no the context</returns>
        public bool SelectByContext(IBspfContext c)
        {
            var item = FindTabByContext(c);
            if (item == null)
            {
                return false;
            }
            // Setting SelectedItem raises SelectionChanged, which stamps the tab's LastAccessedAt.
            tabControl.SelectedItem = item;
            return true;
        }

        public void SelectMain()
        {
            // With no tabs, setting SelectedIndex to 0 would point past the end, so the call does
            // nothing.
            if (tabControl.Items.Count <= 0)
            {
                return;
            }
            tabControl.SelectedIndex = 0;
        }

        /// <summary>
        /// Adds the BSPF web view to tabView with tab, and set the Main WebView if RootBrowser has no view.
        /// </summary>
        /// <param name="b">The BSPF web view.</param>
        /// <param name="title">The tab title</param>
        public void AddWebView(IBspfWebBrowser b, String title = null)
        {
            // Only BspfWebView instances are accepted; any other IBspfWebBrowser is silently
            // ignored.
            var wv = b as BspfWebView;
            if (wv == null)
            {
                return;
            }

            // On the first call the view goes into the root host and the main tab's header button
            // is wired to MainTabItem_Click; no new tab is created.
            if (!HasRootBrowser)
            {
                wfhMain.Child = wv;
                HasRootBrowser = true;
                // Assumes Items[0] is the main tab and that its header is a TabItemMainContent.
                var mti = tabControl.Items[0] as System.Windows.Controls.TabItem;
                var mti_header = mti.Header as TabItemMainContent;
                mti_header.ButtonMain.Click += (s, e) =>
                {
                    MainTabItem_Click(mti_header);
                };
                SetupTabEvents(wv, mti_header);
                return;
            }

            // Control をタブのコンテンツに XAML で埋め込むと、VisualChildrenに入ってしまい、Control のDisposeイベントが実行できなくなる
            var tabContent = new WindowsFormsHost()
            {
                Child = wv
            };

            // The default label uses the item count before this tab is added. For example, with
            // the main tab and one sub tab open, the new tab is labelled "SubView 2".
            var header = new TabItemSubContent() { Label = title == null ? "SubView " + this.tabControl.Items.Count : title };
            var tabItem = new System.Windows.Controls.TabItem()
            {

                // ヘッダー 
                Header = header,
                // タブ本体（content部）
                Content = tabContent,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Height = ((System.Windows.Controls.TabItem)(TabControl.Items[0])).ActualHeight, // mainと同じということで
                Tag = new TabMetaDto(),
            };


            // Mainボタンを押したらクローズする
            header.ButtonMain.Click += (s, e) =>
                {
                    // Remove label if the tab is selected.
                    if (tabItem.IsSelected)
                    {
                        // Clicking the header button of the selected tab asks for confirmation
                        // before removing it; clicking it on an unselected tab only selects that
                        // tab.
                        if (System.Windows.MessageBox.Show(MessageResources.Confirm_Tab_Delete, ControlResources.Label_Confirm, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            RemoveTab(tabItem);
                        }
                    }
                    else
                    {
                        tabControl.SelectedItem = tabItem;
                    }
                };


            // Events are wired before the tab enters the control.
            SetupTabEvents(wv, header);
            this.tabControl.Items.Add(tabItem);

            // The new tab's ActualWidth is only known after layout, so the addition runs at Loaded
            // priority.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                TabWidthWithoutRoot += tabItem.ActualWidth;
                ControlScrollBar();
            }), System.Windows.Threading.DispatcherPriority.Loaded, null);
        }

        /// <summary>
        /// Wiring events for BspfWebView and UI manipulation.
        /// </summary>
        /// <param name="wv">Target BspfWebView</param>
        /// <param name="headerContent">Header content this view will be. If it is not ITabItemContent, nothing will be wired.</param>
        protected virtual void SetupTabEvents(BspfWebView wv, object headerContent)
        {
            // If the header is not an ITabItemContent, no events are wired and TabHeader stays
            // unset.
            var header = headerContent as ITabItemContent;
            if (header == null)
            {
                return;
            }

            // The loading indicator appears only for URLs that PathUtil.IsBrowserTarget accepts,
            // while every DocumentCompleted restores the main state.
            wv.Navigating += (s, e) =>
            {
                // If url is not srcs/index.html, start progress
                if (PathUtil.IsBrowserTarget(e.Url))
                {
                    header.ShowLoading();
                }
            };
            wv.DocumentCompleted += (s, e) =>
            {
                header.ShowMain();
            };
            wv.TabHeader = header;// save header in this WebView
        }

        /// <summary>
        /// Handle "SelectionChanged" event. Note that this event is "bubbled" from tabs.
        /// </summary>
        /// <param name="sender">このイベント発生オブジェクト</param>
        /// <param name="e">イベント状態オブジェクト</param>
        private void tabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Bubbled events carry no TabItem or no TabMetaDto and end here, so only tab
            // selections stamp a last-access time.
            if (e.AddedItems.Count <= 0)
            {
                return;
            }

            var targetTab = e.AddedItems[0] as System.Windows.Controls.TabItem;
            if (targetTab == null)
            {
                return;
            }

            var dto = targetTab.Tag as TabMetaDto;
            if (dto == null)
            {
                return;
            }

            dto.LastAccessedAt = DateTime.Now;
        }

        /// <summary>
        /// Shows the scroll bar only when the tabs strictly exceed the usable width. For example,
        /// with a main tab of 100, other tabs of 250, a control width of 400 and a margin of 50,
        /// the total of 350 is not over 350, so the bar is Collapsed.
        /// </summary>
        public void ControlScrollBar()
        {
            var mainTab = (System.Windows.Controls.TabItem)(tabControl.Items[0]);
            double total = mainTab.ActualWidth + TabWidthWithoutRoot;
            if (total > ((System.Windows.Controls.TabControl)(this.tabControl)).ActualWidth - TabControlRightMargin)
            {
                this.Resources["ScrollVisiblityValue"] = Visibility.Visible;
            }
            else
            {
                this.Resources["ScrollVisiblityValue"] = Visibility.Collapsed;
            }
        }

        private void TabBrowser_SizeChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            ControlScrollBar();
        }

        /// <summary>
        /// Keeps Right for the scroll computation, publishes the full Thickness as the
        /// TabControlMargin resource, then recomputes the scroll bar.
        /// </summary>
        public void SetTabControlMaigin(int Left, int Top, int Right, int Down)
        {
            this.TabControlRightMargin = Right;
            this.Resources["TabControlMargin"] = new System.Windows.Thickness(Left, Top, Right, Down);
            ControlScrollBar();
        }

        // メニューの処理
        private async void MainTabItem_Click(TabItemMainContent header)
        {
            // When another tab is selected, a click only returns to the main tab. When the main
            // tab is already selected and the user is logged in with all login steps finished, it
            // reloads the top page, or warns if the manager has not finished loading. The finally
            // block clears the flag on every path, including the early returns.
            if (_mainTabProcessing) { return; }
            _mainTabProcessing = true;
            try
            {
                if (this.tabControl.SelectedIndex != 0)
                {
                    this.SelectMain();
                    return;
                }

                // Show the top page when the login process has finished.
                var loginUser = this.RootBrowser.Context.LoginInfo;
                if (loginUser.IsLoggedIn && loginUser.IsAllLoginProcessFinished)
                {
                    // start progress
                    var wvMgr = this.RootBrowser.Context.WebViewManager;

                    if (!wvMgr.IsLoadCompleted)
                    {
                        System.Windows.MessageBox.Show(MessageResources.Warn_Cannot_Process);
                        return;
                    }
                    // If the load throws, the catch block logs the error, warns the user and
                    // restores the header's main state.
                    header.ShowLoading();
                    await wvMgr.LoadTopPage(true);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error has occurred.", ex);
                System.Windows.MessageBox.Show(MessageResources.Warn_Cannot_Process, MessageResources.Title_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                header.ShowMain();
            }
            finally
            {
                _mainTabProcessing = false;
            }
        }
    }
}
