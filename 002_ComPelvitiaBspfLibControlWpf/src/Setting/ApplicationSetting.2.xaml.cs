using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Com.Pelvitia.Bspf.Lib;
using Com.Pelvitia.Bspf.Lib.ControlWpf.Utils;
using Com.Pelvitia.Bspf.Lib.Data;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Resource.Resources;
using Com.Pelvitia.Bspf.Lib.Util;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf.Setting
{
    public partial class ApplicationSetting : Page
    {
        /// <summary>
        /// WaitMode変更有フラグ
        /// </summary>
        private bool waitModechangeFlag = false;

        /// <summary>
        /// JNLKeepDays変更有フラグ
        /// </summary>
        private bool jnlKeepDayschangeFlag = false;

        /// <summary>
        /// LogLevel変更有フラグ
        /// </summary>
        private bool logLevelchangeFlag = false;

        /// <summary>
        /// 初期化時のLogLevel
        /// </summary>
        private string initLogLevel;

        /// <summary>
        /// BspfContextオブジェクトを取得します。
        /// </summary>
        public IBspfContext Context;

        /// <summary>
        /// アプリケーション設定画面コントロールのコンストラクタです。
        /// </summary>
        public ApplicationSetting()
        {
            InitializeComponent();

            // A null initLogLevel marks that the next Initialize must reread the level from
            // settings.
            this.initLogLevel = null;
        }

        /// <summary>
        /// コンボボックスに表示する特定の文字列を定義
        /// </summary>
        private List<ApplicationSettingStringItems> logLevelSelectItems = new List<ApplicationSettingStringItems>
        {
                new ApplicationSettingStringItems() {Name = ControlResources.SettingApplicationLogLeveDebug, Value = SettingConstants.LOGLEVEL_DEBUG},
                new ApplicationSettingStringItems() {Name = ControlResources.SettingApplicationLogLeveInfo, Value = SettingConstants.LOGLEVEL_INFO},
                new ApplicationSettingStringItems() {Name = ControlResources.SettingApplicationLogLeveWarn, Value = SettingConstants.LOGLEVEL_WARN},
                new ApplicationSettingStringItems() {Name = ControlResources.SettingApplicationLogLeveError, Value = SettingConstants.LOGLEVEL_ERROR}
        };

        /// <summary>
        /// Reinitializing keeps an unsaved combo selection baseline: once initLogLevel is set, the
        /// stored level is not reread until a save clears it.
        /// </summary>
        public void Initialize(IBspfContext c)
        {
            Context = c;

            IBspfSettings conf = c.Settings;
            txtWaitMode.Value = conf.WaitMode;
            txtJnlKeepDays.Value = conf.JNLKeepDays;
            cbLogLevel.ItemsSource = logLevelSelectItems;
            cbLogLevel.SelectedValuePath = "Value";
            cbLogLevel.DisplayMemberPath = "Name";

            if (!string.IsNullOrEmpty(this.initLogLevel))
            {
                cbLogLevel.SelectedValue = this.initLogLevel;
            }
            else
            {
                string logLevel = conf.LogLevel;
                // The stored level is lower-cased to match the combo item values; a level matching
                // no item leaves the combo with no selection.
                logLevel = logLevel.ToLower();
                this.initLogLevel = logLevel;
                cbLogLevel.SelectedValue = logLevel;
            }
        }

        /// <summary>
        /// 待機時間強制化設定ボタンクリック時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WaitModeSetting_Click(object sender, RoutedEventArgs e)
        {
            IBspfContext context = this.Context;
            if (context == null)
            {
                return;
            }
            context.Settings.WaitMode = txtWaitMode.Value;
            // Saving one value resets all three change flags, so unsaved edits to the other two
            // lose their enabled button.
            initFlag();
        }

        /// <summary>
        /// 待機時間強制化設定WaitMode変更時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WaitMode_TextChanged(object sender, RoutedEventArgs e)
        {
            if (waitModechangeFlag == false)
            {
                // WaitMode is compared with Equals, so the value must be non-null; handlers assume
                // Initialize has set Context.
                if (!Context.Settings.WaitMode.Equals(txtWaitMode.Value))
                {
                    waitModechangeFlag = true;
                    changeSettingButtonEnable();
                }
            }
            else
            {
                if (Context.Settings.WaitMode.Equals(txtWaitMode.Value))
                {
                    waitModechangeFlag = false;
                    changeSettingButtonEnable();
                }
            }
        }

        /// <summary>
        /// アプリケーションログ退避日数設定ボタンクリック時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void JnlKeepDaysSetting_Click(object sender, RoutedEventArgs e)
        {
            IBspfContext context = this.Context;
            if (context == null)
            {
                return;
            }
            context.Settings.JNLKeepDays = txtJnlKeepDays.Value;
            initFlag();
        }

        /// <summary>
        /// アプリケーションログ退避日数設定JnlKeepDays変更時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void JnlKeepDays_TextChanged(object sender, RoutedEventArgs e)
        {
            if (jnlKeepDayschangeFlag == false)
            {
                if (!Context.Settings.JNLKeepDays.Equals(txtJnlKeepDays.Value))
                {
                    jnlKeepDayschangeFlag = true;
                    changeSettingButtonEnable();
                }
            }
            else
            {
                if (Context.Settings.JNLKeepDays.Equals(txtJnlKeepDays.Value))
                {
                    jnlKeepDayschangeFlag = false;
                    changeSettingButtonEnable();
                }
            }
        }

        /// <summary>
        /// ログレベル設定ボタンクリック時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LogLevelSetting_Click(object sender, RoutedEventArgs e)
        {

            IBspfContext context = this.Context;
            if (context == null)
            {
                return;
            }

            ApplicationSettingStringItems selectedItem = this.cbLogLevel.SelectedItem as ApplicationSettingStringItems;
            if (selectedItem == null)
            {
                return;
            }
            context.Settings.LogLevel = selectedItem.Value;
            //ログレベルを更新する。
            ((Log4netXmlMgr)Log4netXmlMgr.Instance).ChangeLogLevel(selectedItem.Value);
            initFlag();
        }

        /// <summary>
        /// ログレベル選択変更時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LogLevelSetting_SelectionChanged(object sender, RoutedEventArgs e)
        {
            ApplicationSettingStringItems selectedItem = this.cbLogLevel.SelectedItem as ApplicationSettingStringItems;
            // Events fired while Initialize fills the combo, before initLogLevel is set, are
            // ignored.
            if (selectedItem == null || this.initLogLevel == null)
            {
                return;
            }
            // Compares against the level loaded at initialization, not the current stored setting.
            if (selectedItem.Value != this.initLogLevel)
            {

                logLevelchangeFlag = true;
                changeSettingButtonEnable();

            }
            else
            {
                logLevelchangeFlag = false;
                changeSettingButtonEnable();

            }

        }

        /// <summary>
        /// 一つでも値を変更した場合、Updateボタンを活性状態になる。
        /// </summary>
        private void changeSettingButtonEnable()
        {
            // All three save buttons share one enabled state, so changing any field enables every
            // button.
            if (waitModechangeFlag == true || jnlKeepDayschangeFlag == true || logLevelchangeFlag == true)
            {
                this.btnJnlKeepDaysSetting.IsEnabled = true;
                this.btnLogLevelSetting.IsEnabled = true;
                this.btnWaitModeSetting.IsEnabled = true;
            }
            else
            {
                this.btnJnlKeepDaysSetting.IsEnabled = false;
                this.btnLogLevelSetting.IsEnabled = false;
                this.btnWaitModeSetting.IsEnabled = false;
            }
        }

        /// <summary>
        /// 変更フラグを初期化する。
        /// </summary>
        private void initFlag()
        {
            // Clearing the baseline makes the next Initialize reread the now-saved level.
            this.initLogLevel = null;
            this.waitModechangeFlag = false;
            this.jnlKeepDayschangeFlag = false;
            this.logLevelchangeFlag = false;
            this.btnJnlKeepDaysSetting.IsEnabled = false;
            this.btnLogLevelSetting.IsEnabled = false;
            this.btnWaitModeSetting.IsEnabled = false;
        }

    }
}
