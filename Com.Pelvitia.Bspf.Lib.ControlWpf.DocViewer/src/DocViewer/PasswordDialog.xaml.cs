/*
 * Asks for a password and hands it to a caller-supplied callback whenever the window closes. OK
 * stores the typed value before closing. Cancel and any other way of closing leave the stored
 * value unchanged, so the callback receives null if OK was never pressed.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf.DocViewer
{
    /// <summary>
    /// Interaction ロジック for PasswordDialog.xaml
    /// </summary>
    public partial class PasswordDialog : Window
    {
        //ドキュメントビューワを作った人が指定したメソッドへのデリケートのメンバ変数
        //このデリケートの内部メソッドにWindow_Closingの処理で「password」に対して最新の値が設定されている状態で起動される
        Action<string> passwordCallBackMethod= null;
        
        //入力されたパスワード値保持用
        string password;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PasswordDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// OKボタン押下時の処理
        /// </summary>
        private void PasswordDefine_Button_Click(object sender, RoutedEventArgs e)
        {
            //passwordに入力値をセットを行う
            password = this.PasswordDlg.Password;

            // Closing raises Window_Closing, which passes the value just stored to the callback.
            this.Close();
        }

        /// <summary>
        /// キャンセルボタン押下時の処理
        /// </summary>
        private void PasswordCancel_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// ビューア側で指定できるメソッドの指定を行うメソッド
        /// </summary>
        /// <param name="callback">ウィンドウが閉じられる際にビューア側で指定したメソッドを実行するためのデリケート</param>
        public void SetPasswordCallback(Action<string> callback)
        {
            // Only the last callback set is kept, and it must be set before the window closes to
            // be called.
            this.passwordCallBackMethod = callback;
        }

        /// <summary>
        /// ウィンドウが閉じられる際に発生するイベント発火時の処理
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Without a callback the entered password is simply dropped.
            if (passwordCallBackMethod != null)
            {
                passwordCallBackMethod(password);
            }
        }
    }
}
