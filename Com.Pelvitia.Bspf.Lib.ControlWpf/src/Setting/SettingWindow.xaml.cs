/*
 * A settings window holds login, application and version pages, created once with the window and
 * reused, and shows one of them at a time in a single frame through its navigation service.
 * Initialize hands the context to all three pages. Each link click re-initializes the chosen page
 * from the stored context before navigating, disables that page's link and enables the other two.
 * SetOpenPage must be called before the frame loads, because on load the stored page type selects
 * the login or application page; any other value leaves the frame empty. A server change raised by
 * the login page's server-setting control closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using Com.Pelvitia.Bspf.Lib;
using Com.Pelvitia.Bspf.Lib.ControlWpf.Setting;
using Com.Pelvitia.Bspf.Lib.Resource.Resources;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf.Setting
{
    public partial class SettingWindow : Window
    {
        /// <summary>
        /// BspfContextを参照
        /// </summary>
        private IBspfContext Context;

        /// <summary>
        /// ログイン設定画面
        /// </summary>
        public readonly LoginSetting loginsettingpage = new LoginSetting();

        /// <summary>
        /// アプリケーション設定画面
        /// </summary>
        public readonly ApplicationSetting applicationsettingpage = new ApplicationSetting();

        /// <summary>
        /// バージョン情報画面
        /// </summary>
        public readonly VersionInformation versioninformationpage = new VersionInformation();

        /// <summary>
        /// NavigationService
        /// </summary>
        private NavigationService _navi;
        
        /// <summary>
        /// 開閉された画面を識別する
        /// </summary>
        private Int32 openpagetype;

        /// <summary>
        /// 設定画面コントロールのコンストラクタです。
        /// </summary>
        public SettingWindow()
        {
            InitializeComponent();
            // The navigation service is taken once after InitializeComponent, so every page switch
            // goes through the frame defined in the markup.
            _navi = settingFrame.NavigationService;
            // Serverの設定を変更した場合は設定画面を閉じる
            loginsettingpage.serverSetting.ServerChanged += (s, e) =>
            {
                // The whole window closes, not just the login page.
                this.Close();
            };
        }

        /// <summary>
        /// 設定画面Bspfデータ初期値セット
        /// </summary>
        /// <param name="c">BspfContext</param>
        public void Initialize(IBspfContext c)
        {
            // Kept so the link handlers can re-initialize their page with it on every switch.
            this.Context = c;
            loginsettingpage.Initialize(c);
            applicationsettingpage.Initialize(c);
            versioninformationpage.Initialize(c);
        }

        /// <summary>
        /// 開閉する画面を識別する
        /// </summary>
        /// <param name="type">開かれた画面</param>
        public void SetOpenPage(Int32 type)
        {
            // This is read only by settingFrame_Loaded, so a value set after the frame has loaded
            // does not navigate by itself.
            this.openpagetype = type;
        }

        /// <summary>
        /// ログイン設定ページへ直接移動
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void link_LoginSettingClick(object sender, RoutedEventArgs e)
        {
            link_LoginSetting.IsEnabled = false;
            link_ApllicationSetting.IsEnabled = true;
            link_VersionInformation.IsEnabled = true;
            // Re-initializing reloads the stored settings into the page, replacing any unsaved
            // input left there from an earlier visit.
            loginsettingpage.Initialize(Context);
            this.Title = ControlResources.Setting_Login_Title;
            _navi.Navigate(this.loginsettingpage);
        }

        /// <summary>
        /// アプリケーション設定ページへ直接移動
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void link_AppllicationSettingClick(object sender, RoutedEventArgs e)
        {
            link_LoginSetting.IsEnabled = true;
            link_ApllicationSetting.IsEnabled = false;
            link_VersionInformation.IsEnabled = true;
            applicationsettingpage.Initialize(Context);
            this.Title = ControlResources.Setting_Portal_Operation;
            _navi.Navigate(this.applicationsettingpage);
        }

        /// <summary>
        /// バージョン情報ページへ直接移動
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void link_VersionInformationClick(object sender, RoutedEventArgs e)
        {
            link_LoginSetting.IsEnabled = true;
            link_ApllicationSetting.IsEnabled = true;
            link_VersionInformation.IsEnabled = false;
            versioninformationpage.Initialize(Context);
            // Unlike the other two links, this one leaves the window title unchanged, so the
            // previous page's title stays.
            _navi.Navigate(this.versioninformationpage);
        }

        /// <summary>
        /// ページ表示時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void settingFrame_Loaded(object sender, RoutedEventArgs e)
        {
            // The integer is compared with the enum values. The version page has no branch here
            // and can only be reached by its link.
            if (openpagetype == (int)SettingHyperlinkType.LOGINSETTING)
            {
                link_LoginSettingClick(sender, e);
            }
            else if (openpagetype == (int)SettingHyperlinkType.APPLICATIONSETTING)
            {
                link_AppllicationSettingClick(sender, e);
            }
        }

        /// <summary>
        /// ハイパーリンクにマウスが当たった時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void link_MouseEnter(object sender, RoutedEventArgs e)
        {
            Hyperlink hyperlink = sender as Hyperlink;
            if (hyperlink == null)
            {
                return;
            }
            // This underlines the link on hover; senders that are not hyperlinks are ignored.
            hyperlink.TextDecorations = TextDecorations.Underline;
        }

        /// <summary>
        /// ハイパーリンクからマウスが離れた時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void link_MouseLeave(object sender, RoutedEventArgs e)
        {
            Hyperlink hyperlink = sender as Hyperlink;
            if (hyperlink == null)
            {
                return;
            }
            // Setting the decorations to null removes the hover underline again.
            hyperlink.TextDecorations = null;
        }
    }
}
