/*
 * A login-settings page loads the stored auto-login name, password and on/off flag from the
 * context settings into its controls. It then tracks whether each of the three differs from its
 * stored value and keeps the save button enabled only while at least one differs. Initialize must
 * run first: it hands the context to serverSetting, from which the Context property is read, and
 * most handlers dereference Context and its Settings directly. On save, the inputs are validated
 * and written back into the settings. A save-setting message is then sent through the context's
 * service, and the change flags are reset. The auto-login section appears only after Initialize
 * finds a logged-in user with forced or setting-enabled auto-login.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using log4net;
using Com.Pelvitia.Bspf.Lib;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Logic;
using Com.Pelvitia.Bspf.Lib.Resource.Resources;
using Com.Pelvitia.Bspf.Lib.Util;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf.Setting
{
    public partial class LoginSetting : Page
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ApplicationSetting));

        /// <summary>
        /// ユーザID変更有フラグ
        /// </summary>
        private bool userIDchangeFlag = false;

        /// <summary>
        /// password変更有フラグ
        /// </summary>
        private bool passwordchangeFlag = false;

        /// <summary>
        /// 自動ログイン変更有フラグ
        /// </summary>
        private bool autoLoginchangeFlag = false;

        /// <summary>
        /// BspfContextオブジェクトを取得します。
        /// </summary>
        public IBspfContext Context { get { return serverSetting.Context; } }

        /// <summary>
        /// ログイン設定画面コントロールのコンストラクタです。
        /// </summary>
        public LoginSetting()
        {
            InitializeComponent();
            // The auto-login section starts collapsed, and only Initialize can make it visible
            // again.
            this.spAutoLoginSetting.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Call this before the page is used. The event handlers read Settings through Context,
        /// which only exists once serverSetting has received the context here.
        /// </summary>
        public void Initialize(IBspfContext c)
        {
            serverSetting.Initialize(c);
            IBspfSettings conf = c.Settings;
            this.txtLoginName.Text = conf.AutoLoginName;
            this.txtPassword.Password = conf.AutoLoginPassword;
            // Assigning a plain bool leaves IsChecked non-null, which the .Value reads in
            // chkAutoLoginSetting, the click handler and the validation rely on.
            this.chkAutoLogin.IsChecked = conf.IsAutoLogin;
            //自動ログイン情報レイアウトを更新する。
            this.chkAutoLoginSetting();
            //ログイン済みで自動ログインが有効な場合、自動ログイン設定を表示する。
            if (c.LoginInfo == null || !c.LoginInfo.IsLoggedIn)
            {
                // Without login info or a logged-in user, the section keeps its current
                // visibility, which is collapsed on a first call.
                return;
            }
            // Either flag alone is enough to reveal the section; with both false it stays as it
            // was.
            if (c.Settings.IsForceAutoLoginEnabled || c.Settings.IsSettingAutoLoginEnabled)
            {
                spAutoLoginSetting.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 設定ボタンクリック時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            IBspfContext context = this.Context;
            if (context == null)
            {
                // A null context means Initialize has not supplied one through serverSetting, so
                // nothing is written or sent.
                return;
            }
            //自動ログイン検証
            if (!this.ValidateAutoLoginSetting()) 
            {
                // A failed check has already shown its message box. The settings and change flags
                // stay untouched, so the button remains enabled for a retry.
                return;
            }
            
            // The values are written before the message below is sent, so the settings already
            // hold the new values when it is dispatched.
            context.Settings.IsAutoLogin = this.chkAutoLogin.IsChecked.Value;
            context.Settings.AutoLoginName = this.txtLoginName.Text;
            context.Settings.AutoLoginPassword = this.txtPassword.Password;

            context.Service.SendBspfMessage(new BspfMessageArgs(
                this.Context, BspfMessageArgs.MSG_SAVE_SETTING, null));

            //保存したら、変更フラグを初期化する。
            this.initFlag();
        }

        /// <summary>
        /// テキストボックスフォーカス取得時イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txt_GotFocus(Object sender, RoutedEventArgs e)
        {
            // Assumes Initialize has supplied a context. The virtual keyboard is shown on focus
            // only while the auto-display setting is on.
            if (Context.Settings.IsKeyboardAutoDisplay)
            {
                VirtualKeyboardUtil.TextBox_GotFocus(sender, e);
            }
        }

        /// <summary>
        /// テキストボックスフォーカス消失時イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txt_LostFocus(Object sender, RoutedEventArgs e)
        {
            if (Context.Settings.IsKeyboardAutoDisplay)
            {
                VirtualKeyboardUtil.TextBox_LostFocus(sender, e);
            }
        }  
        /// <summary>
        /// ユーザID変更時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void userID_TextChanged(object sender, RoutedEventArgs e)
        {
            //初期値が前回値と同じ場合、Updateボタンは非活性になる。
            //前回値が異なる場合、Updateボタンは活性になる。
            if (userIDchangeFlag == false)
            {
                // The flag flips only when the text crosses the equal/unequal boundary with the
                // stored name. For example, with "abc" stored, typing "abcd" sets the flag and
                // enables the button, and deleting back to "abc" clears it. Further edits while
                // the text already differs change nothing.
                if (!string.Equals(Context.Settings.AutoLoginName, txtLoginName.Text))
                {
                    userIDchangeFlag = true;
                    // The button state is recomputed from all three flags, so reverting this field
                    // keeps the button enabled if another field still differs.
                    changeSettingButtonEnable();
                }
            }
            //前回値異なるから、前回値に戻る場合、Updateボタンは非活性になる。
            else
            {
                if (string.Equals(Context.Settings.AutoLoginName, txtLoginName.Text))
                {
                    userIDchangeFlag = false;
                    changeSettingButtonEnable();
                }
            }
        }

        /// <summary>
        /// パスワード変更時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void passwordChanged(object sender, RoutedEventArgs e)
        {
            if (passwordchangeFlag == false)
            {
                // This uses the same boundary logic as the user ID, comparing the password box
                // text with the stored password string as is.
                if (!string.Equals(Context.Settings.AutoLoginPassword, txtPassword.Password))
                {
                    passwordchangeFlag = true;
                    changeSettingButtonEnable();
                }
            }
            else
            {
                if (string.Equals(Context.Settings.AutoLoginPassword, txtPassword.Password))
                {
                    passwordchangeFlag = false;
                    changeSettingButtonEnable();
                }
            }
        }

        /// <summary>
        /// 自動ログインチェックボックス状況による表示設定ボックス
        /// </summary>
        private void chkAutoLoginSetting()
        {
            // This shows or hides the name and password rows together with the check box. .Value
            // would throw if IsChecked were null.
            if (chkAutoLogin.IsChecked.Value)
            {
                this.gridLoginName.Visibility = Visibility.Visible;
                this.spLoginName.Visibility = Visibility.Visible;
                this.gridLoginPassword.Visibility = Visibility.Visible;
                this.spLoginPassword.Visibility = Visibility.Visible;
            }
            else
            {
                this.gridLoginName.Visibility = Visibility.Collapsed;
                this.spLoginName.Visibility = Visibility.Collapsed;
                this.gridLoginPassword.Visibility = Visibility.Collapsed;
                this.spLoginPassword.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 自動ログインチェックボックスのクリック時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void autoLoginClicked(object sender, RoutedEventArgs e)
        {
            // The layout is updated on every click, before and regardless of the change-flag
            // handling below.
            chkAutoLoginSetting();

            if (autoLoginchangeFlag == false)
            {
                // The check box is compared with the stored IsAutoLogin. Clicking twice returns to
                // the stored value, which clears the flag again.
                if (Context.Settings.IsAutoLogin != chkAutoLogin.IsChecked.Value)
                {
                    autoLoginchangeFlag = true;
                    changeSettingButtonEnable();
                }
            }
            else
            {
                if (Context.Settings.IsAutoLogin == chkAutoLogin.IsChecked.Value)
                {
                    autoLoginchangeFlag = false;
                    changeSettingButtonEnable();
                }
            }
        }

        /// <summary>
        /// 一つでも値を変更した場合、Updateボタンを活性状態になる。
        /// </summary>
        private void changeSettingButtonEnable()
        {
            // For example, if only the password differs, the button is enabled. Once it is
            // reverted and all three flags are false, the button is disabled.
            if (userIDchangeFlag == true || passwordchangeFlag == true || autoLoginchangeFlag == true)
            {
                this.btnSetting.IsEnabled = true;
            } 
            else 
            {
                this.btnSetting.IsEnabled = false;
            }
        }

       /// <summary>
       /// 変更フラグを初期化する。
       /// </summary>
        private void initFlag()
        {
            this.userIDchangeFlag = false;
            this.passwordchangeFlag = false;
            this.autoLoginchangeFlag = false;
            // This disables the button directly instead of calling changeSettingButtonEnable; the
            // result is the same, since every flag is now false.
            this.btnSetting.IsEnabled = false;
        }

        /// <summary>
        /// 自動ログイン設定を検証する。
        /// </summary>
        /// <returns>検証合格の場合はtrue</returns>
        private bool ValidateAutoLoginSetting()
        {
            // All checks apply only when auto-login is checked. With it unchecked, whatever name
            // and password are in the boxes are saved unchecked. The first failing check shows its
            // message and stops the rest.
            bool isAutoLogin = chkAutoLogin.IsChecked.Value;
            string loginName = txtLoginName.Text;
            string password = txtPassword.Password;

            if (isAutoLogin)
            {
                // Count() enumerates the string's characters, so it equals Length. An empty name
                // or password fails here, before the pattern checks.
                if (loginName.Count() == 0 || password.Count() == 0)
                {
                    MessageBox.Show(MessageResources.Failure_No_Login_Text, MessageResources.Title_Confirm);
                    return false;
                }
            }
            if (isAutoLogin)
            {
                // The login name must be 1 to 80 characters long, using only lowercase letters,
                // digits and the listed symbols. For example, "User@x" fails because of the
                // capital U.
                if (!Regex.IsMatch(loginName, "^[0-9a-z@.!#\\$%`/=\\?^'{|}~_-]+$") ||
                    (loginName.Count() > 80))
                {
                    MessageBox.Show(MessageResources.Failure_Unsupported_Login_Text, MessageResources.Title_Confirm);
                    return false;
                }
            }
            if (isAutoLogin)
            {
                // The password must be 1 to 99 characters long, using letters of either case,
                // digits and the listed symbols. For example, a password containing a space fails.
                if (!Regex.IsMatch(password, "^[0-9a-zA-Z!#\\$%,/;<>\\?\\+@_-]+$") ||
                    (password.Count() > 99))
                {
                    MessageBox.Show(MessageResources.Failure_Unsupported_PASS_Text, MessageResources.Title_Confirm);
                    return false;
                }
            }
            // This is also reached directly when auto-login is unchecked.
            return true;
        }
    }
}
