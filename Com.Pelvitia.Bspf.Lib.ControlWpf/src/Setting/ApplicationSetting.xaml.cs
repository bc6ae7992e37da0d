using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using log4net;
using log4net.Config;

using Com.Pelvitia.Bspf.Lib.Util;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Logic;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Velvitia.Lib.Common.Util;
using System.Text.RegularExpressions;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Cms.Dto;
using Com.Pelvitia.Bspf.Lib.Resource.Resources;
using System.Threading.Tasks;
using System.Collections.Generic;
using Com.Pelvitia.Bspf.Lib.ControlWpf.Utils;
using Com.Pelvitia.Bspf.Lib.Data;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf.Setting
{
    /// <summary>Displays Setting Dialog</summary>
    public partial class ApplicationSetting : Page
    {
        #region Log4net
        /// <summary>logger of ApplicationSetting.</summary>
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
        #region field
        #region Settings change confirmation flag
        /// <summary>Flag that device code is changed</summary>
        private bool deviceCode_chageFlag = false;
        /// <summary>Flag that network check interval is changed</summary>
        private bool networkCheckTime_changeFlag = false;
        /// <summary>Flag that update check interval is changed</summary>
        private bool updateCheckTime_changeFlag = false;
        /// <summary>Flag that interval of sending operation log has been changed</summary>
        private bool sendOperationLogTime_changeFlag = false;
        /// <summary>Flag that interval of sending Html application log has been changed</summary>
        private bool sendHtmlAppLogTime_changeFlag = false;
        /// <summary>Flag that contents size is changed</summary>
        private bool contentsSize_changeFlag = false;
        /// <summary>Flag that the line type to alart when downloading is changed</summary>
        private bool lineType_changeFlag = false;
        /// <summary>Flag that whether to alart or not when download contents is changed</summary>
        private bool downloadAlart_changeFlag = false;
        /// <summary>Flag that minimum deletion of server info contents is changed</summary>
        private bool infoDeleteTime_changeFlag = false;
        #endregion
        /// <summary>Input BspfContext in this field.</summary>
        public IBspfContext Context;
        #endregion
        #region constructor
        /// <summary>Constructor</summary>
        public ApplicationSetting()
        {
            InitializeComponent();
            // Developer-only parts start hidden; only SetDebugComponentsVisibilty or
            // EnableVersionCmsApiSetting make them visible again.
            SetDebugComponentsVisibilty(Visibility.Collapsed);

            // A null initLogLevel marks that the next Initialize must reread the level from
            // settings.
            this.initLogLevel = null;
        }
        #endregion

        #region method

        /// <summary>
        /// Enable the CmsAPI Version Setting.
        /// </summary>
        public void EnableVersionCmsApiSetting()
        {
            this.rangeDeveloper.Visibility = System.Windows.Visibility.Visible;
            this.rangeVersionCmsApi.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>Called immediately after the control is loaded.</summary>
        /// <param name="c">Object of IBspfContext.</param>
        public void Initialize(IBspfContext c)
        {
            // Context must be assigned before any control is filled in, because setting Text or
            // IsChecked below raises handlers that read Context.Settings.
            this.Context = c;
            IBspfSettings s = c.Settings;

            // This raises deviceCode_TextChanged, but the text equals the saved code, so the
            // change flag stays false and the Settings button stays disabled.
            this.txtDeviceCode.Text = s.DeviceCode;
            // The interval combos list minutes, the size combo megabytes.
            foreach (var cb in new[] { cbNetworkCheckTime, cbUpdateCheckTime, cbSendOperationLogTime, cbSendHtmlAppLogTime, cbInfoDeleteTime, cbContentsSize })
            {
                cb.ItemsSource = cb == cbContentsSize ? sizeSelectItems : minuteSelectItems;
                cb.SelectedValuePath = "Value";
                cb.DisplayMemberPath = "Name";
            }
            // Stored seconds become whole minutes by integer division, so 90 s shows as 1 and 59 s
            // as 0. The selection only takes effect if the combo holds an item whose value equals
            // this boxed int.
            this.cbNetworkCheckTime.SelectedValue = s.IntervalServerConnectionCheckSecond / 60;
            // Stored kilobytes become megabytes at 1000 KB per MB, truncated: 50000 KB shows as 50
            // and 1500 KB as 1.
            this.cbContentsSize.SelectedValue = (int)(s.SizeAlertDownloadingKB / 1000);
            this.cbDownloadAlart.IsChecked = s.IsDownloadingSizeRestriction;
            this.cbUpdateCheckTime.SelectedValue = s.IntervalContentUpdatingCheckSecond / 60;
            this.cbSendOperationLogTime.SelectedValue = s.IntervalOperationLogSecond / 60;
            this.cbSendHtmlAppLogTime.SelectedValue = s.IntervalHtmlAppLogSecond / 60;
            this.cbLineType.SelectedValue = s.NetworkTypeAlertDownloading;

            // Version information of application control
            this.lbVersion.Content = SystemUtil.DisplayVersion;
            // Storage cleanup, full download and full delete all work on the logged-in user's
            // content, so they are offered only after login.
            if (c.LoginInfo.IsLoggedIn)
            {
              // Enbaled if login completes
              btnCleanup.IsEnabled = true;
              btnSiteDownloadAll.IsEnabled = true;
              btnContentsDeleteAll.IsEnabled = true;
            }
            else
            {
              btnCleanup.IsEnabled = false;
              btnSiteDownloadAll.IsEnabled = false;
              btnContentsDeleteAll.IsEnabled = false;
            }

            // Initializing UIs to show or not
            this.rangeVersion.Visibility = System.Windows.Visibility.Visible;
            this.rangeDeviceCode.Visibility = System.Windows.Visibility.Visible;
            this.rangeSiteDownloadAll.Visibility = System.Windows.Visibility.Visible;
            // With no tenant server setting, the defaults above keep version, device code and full
            // download visible. Otherwise each tenant flag decides.
            if (this.Context.LoginInfo.TenantServerSetting != null)
            {
              this.rangeVersion.Visibility = this.Context.LoginInfo.TenantServerSetting.IsSettingControlVersion ? Visibility.Visible : Visibility.Collapsed;
              this.rangeDeviceCode.Visibility = this.Context.LoginInfo.TenantServerSetting.IsSettingControlAssetManagementNumber ? Visibility.Visible : Visibility.Collapsed;
              this.rangeSiteDownloadAll.Visibility = this.Context.LoginInfo.TenantServerSetting.IsSettingControlSiteCollectivelyDownload ? Visibility.Visible : Visibility.Collapsed;
            }

            // The checkbox means "connected", so it holds the inverse of IsOffline. Setting
            // IsChecked raises Checked or Unchecked only when the value changes. The handlers then
            // write the same value back, and the server connection handler also requests a
            // connectability update.
            this.chkServerConnection.IsChecked = !s.IsOffline;
            this.chkForceAutoLoginEnabled.IsChecked = s.IsForceAutoLoginEnabled;
            this.chkSuppressScriptWarnings.IsChecked = s.IsSuppressScriptWarnings;
            this.chkKeyboardAutoDisplay.IsChecked = s.IsKeyboardAutoDisplay;
            this.txtVersionCmsApi.Text = s.VersionCmsApi;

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

        /// <summary>Set the visibility of developer-specific display components.</summary>
        /// <param name="v">Visibility to be set.</param>
        public void SetDebugComponentsVisibilty(Visibility v)
        {
            // Server connection setting
            this.chkServerConnection.Visibility = v;
            // Force automatic login
            this.chkForceAutoLoginEnabled.Visibility = v;
            // Script warning message
            this.chkSuppressScriptWarnings.Visibility = v;
            // App login log transmission 
            this.btnSendApplicationLog.Visibility = v;
            // Service developer letter
            this.lbNotice.Visibility = v;
            // CmsApi version setting
            this.rangeVersionCmsApi.Visibility = v;
            // Keyboard display
            this.rangeKeyboard.Visibility = v;

            //Disabled DownloadAlart setting
            this.rangeDownloadAlart.Visibility = v;
            // The contents size row shares the download alert's visibility, so both show or hide
            // together.
            this.rangeContentsSize.Visibility = v;
            //Disabled cbUpdateCheckTime setting
            this.rangeUpdateCheckTime.Visibility = v;
            //Disabled cbSendOperationLogTime setting
            this.rangeSendOperationLogTime.Visibility = v;
            //Disabled cbSendHtmlAppLogTime setting
            this.rangeSendHtmlAppLogTime.Visibility = v;
            //Disabled cbLineType setting
            this.rangeLineType.Visibility = v;
            //Disabled cbInfoDeleteTime setting
            this.rangeInfoDeleteTime.Visibility = v;
            //Disabled cbNetworkCheckTime setting
            this.rangeNetworkCheckTime.Visibility = v;

            this.btnGenerateDeviceCode.Visibility = v;
            // This also collapses rangeDeveloper. EnableVersionCmsApiSetting shows it again
            // together with the CMS API version row only.
            this.rangeDeveloper.Visibility = v;
        }
        #endregion

        //---------------------------------- Callback event handler ------------------------

        #region callback method

        #region Common (setting)
        /// <summary>Called when the button to tap setting. </summary>
        /// <param name="sender">The button "Settings".</param>
        /// <param name="e">Object storing event information.</param>
        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without a context there is nothing to save into, so the click is ignored.
                IBspfContext c = this.Context;
                if(c == null) return;

                string dCode = txtDeviceCode.Text;
                // An invalid code aborts the whole save, so no other setting is written either.
                // The validator has already shown the reason.
                if(!ValidateDevideCode(dCode)) return;

                object cbNetworkCheckVal = cbNetworkCheckTime.SelectedValue;
                object cbContentsSizeVal = cbContentsSize.SelectedValue;
                object cbUpdateCheckVal = cbUpdateCheckTime.SelectedValue;
                object cbOperationLogVal = cbSendOperationLogTime.SelectedValue;
                object cbHtmlAppLogVal = cbSendHtmlAppLogTime.SelectedValue;
                object cbLineTypeVal = cbLineType.SelectedValue;

                c.Settings.DeviceCode = dCode;
                // A null selection leaves the stored value untouched. The cast unboxes, so the
                // combo values must be boxed ints. Minutes become seconds, for example 5 becomes
                // 300.
                if (cbNetworkCheckVal != null) c.Settings.IntervalServerConnectionCheckSecond = (int)cbNetworkCheckVal * 60;
                // Megabytes become kilobytes at 1000 per MB, so 20 becomes 20000 and matches the
                // division used when loading.
                if (cbContentsSizeVal != null) c.Settings.SizeAlertDownloadingKB = (int)cbContentsSizeVal * 1000;
                // Value is read directly, so the checkbox must be two-state and never null.
                c.Settings.IsDownloadingSizeRestriction = cbDownloadAlart.IsChecked.Value;
                if (cbUpdateCheckVal != null) c.Settings.IntervalContentUpdatingCheckSecond = (int)cbUpdateCheckVal * 60;
                if (cbOperationLogVal != null) c.Settings.IntervalOperationLogSecond = (int)cbOperationLogVal * 60;
                if (cbHtmlAppLogVal != null) c.Settings.IntervalHtmlAppLogSecond = (int)cbHtmlAppLogVal * 60;
                if (cbLineTypeVal != null) c.Settings.NetworkTypeAlertDownloading = cbLineTypeVal.ToString();

                // The save message is sent only after every setting above has been assigned, so
                // the save sees the complete set.
                c.Service.SendBspfMessage(new BspfMessageArgs(Context, BspfMessageArgs.MSG_SAVE_SETTING, null));

                // Reset the setting value confirmation flag
                InitFlags();
            }
            catch(Exception ex)
            {
                Logger.Error("Unexpected error has occurred in adapting settings.", ex);
                MessageBox.Show(MessageResources.Failure_State_Internal_Error, MessageResources.Title_Confirm);
            }
        }

        /// <summary>Called when the button to clean-up storage is tapped.
        /// Clean-up the storage to available space.</summary>
        /// <param name="sender">"Cleanup" button.</param>
        /// <param name="e">Object storing event information.</param>
        private async void btnCleanup_Click(object sender, RoutedEventArgs e)
        {
            if(MessageBox.Show(MessageResources.Confirm_Cleanup, MessageResources.Title_Confirm, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                try
                {
                    // Execute is awaited first, and the common local storage is deleted afterwards
                    // on the instance it returns.
                    CleanupLogic cl = await new CleanupLogic(Context).Execute();
                    cl.DeleteCommonLocalStorage();
                }
                catch(Exception ex)
                {
                    Logger.Error("Unexpected error has occurred in cleanup.", ex);
                    MessageBox.Show(MessageResources.Failure_State_Internal_Error, MessageResources.Title_Confirm);
                }
            }
        }
        #endregion

        #region DropDownClosed
        /// <summary> Called when Combobox (DropDownClosed) is changed.</summary>
        /// <param name="sender">Object that evoked an event.</param>
        /// <param name="e">Object storing event information.</param>
        private void cbDropDownClosed(object sender, EventArgs e)
        {
            int settingValue = 0;
            int uiValue = 0;

            // The handler dispatches on the control's x:Name, so renaming a combo in XAML silently
            // turns this handler into a no-op for it.
            string target = (sender as ComboBox).Name;

            switch(target)
            {
                case "cbNetworkCheckTime":
                    if(cbNetworkCheckTime.SelectedValue == null) return;
                    // Both sides are compared in whole minutes, using the same truncation as
                    // Initialize.
                    settingValue = Context.Settings.IntervalServerConnectionCheckSecond / 60;
                    uiValue = (int)cbNetworkCheckTime.SelectedValue;
                    changeFlag(ref this.networkCheckTime_changeFlag, settingValue, uiValue);
                    break;

                case "cbUpdateCheckTime":
                    if(cbUpdateCheckTime.SelectedValue == null) return;
                    settingValue = Context.Settings.IntervalContentUpdatingCheckSecond / 60;
                    uiValue = (int)cbUpdateCheckTime.SelectedValue;
                    changeFlag(ref this.updateCheckTime_changeFlag, settingValue, uiValue);
                    break;

                case "cbSendOperationLogTime":
                    if(cbSendOperationLogTime.SelectedValue == null) return;
                    settingValue = Context.Settings.IntervalOperationLogSecond / 60;
                    uiValue = (int)cbSendOperationLogTime.SelectedValue;
                    changeFlag(ref this.sendOperationLogTime_changeFlag, settingValue, uiValue);
                    break;

                case "cbSendHtmlAppLogTime":
                    if(cbSendHtmlAppLogTime.SelectedValue == null) return;
                    settingValue = Context.Settings.IntervalHtmlAppLogSecond / 60;
                    uiValue = (int)cbSendHtmlAppLogTime.SelectedValue;
                    changeFlag(ref this.sendHtmlAppLogTime_changeFlag, settingValue, uiValue);
                    break;

                case "cbContentsSize":
                    if(cbContentsSize.SelectedValue == null) return;
                    // The comparison uses the same KB-to-MB truncation as Initialize, so an
                    // unchanged selection compares equal.
                    settingValue = (int)(Context.Settings.SizeAlertDownloadingKB / 1000);
                    uiValue = (int)cbContentsSize.SelectedValue;
                    changeFlag(ref this.contentsSize_changeFlag, settingValue, uiValue);
                    break;
                // The info cleanup interval never changes its flag here, so it never enables the
                // Settings button.
                case "cbInfoDeleteTime":
                    break;
            }
        }

        /// <summary>Flag processing when combobox have been changed.</summary>
        /// <param name="flag">Flag that need to be changed.</param>
        /// <param name="currentValue">Current setting value.</param>
        /// <param name="changeValue">Value of combobox.</param>
        private void changeFlag(ref bool flag, int currentValue, int changeValue)
        {
            //if flag is false 
            if(!flag)
            {
                //When settings value and value of combobox are different.
                if(currentValue != changeValue)
                {
                    //Change flag to true and enable setting button.
                    flag = true;
                    // The button state is recomputed only when the flag flips. An unchanged flag
                    // cannot change the combined result.
                    changeSettingButtonEnable();
                }
            }
            //if flag is true
            else
            {
                //When settings value and value of combobox are same.
                if(currentValue == changeValue)
                {
                    //Change flag to false and disable setting button.
                    flag = false;
                    changeSettingButtonEnable();
                }
            }
        }

        /// <summary>Called when the combobox(string) have been changed.</summary>
        /// <param name="sender">Object whibh is the event target.</param>
        /// <param name="e">Object storing event information.</param>
        private void cbString_DropDownClosed(object sender, EventArgs e)
        {
            // With no selection there is nothing to compare, and the flag keeps its current state.
            if(this.cbLineType.SelectedValue == null) return;

            if(!lineType_changeFlag)
            {
                // string.Equals is null-safe and ordinal, so a null saved line type counts as
                // different from any selection.
                if(!string.Equals(Context.Settings.NetworkTypeAlertDownloading, cbLineType.SelectedValue.ToString()))
                {
                    lineType_changeFlag = true;
                    changeSettingButtonEnable();
                }
            }
            else
            {
                if(string.Equals(Context.Settings.NetworkTypeAlertDownloading, cbLineType.SelectedValue.ToString()))
                {
                    lineType_changeFlag = false;
                    changeSettingButtonEnable();
                }
            }
        }

        #endregion DropDownClosed

        #region ClickEvent 

        /// <summary>Called when the check box Changed.</summary>
        /// <param name="sender">Object whibh is the event target.</param>
        /// <param name="e">Object storing event information.</param>
        private void cbDownloadAlart_Clicked(object sender, RoutedEventArgs e)
        {
            if(!downloadAlart_changeFlag)
            {
                // This compares against the saved value rather than the previous click, so
                // toggling twice returns the flag to false.
                if(Context.Settings.IsDownloadingSizeRestriction != cbDownloadAlart.IsChecked.Value)
                {
                    downloadAlart_changeFlag = true;
                    changeSettingButtonEnable();
                }
            }
            else
            {
                if(Context.Settings.IsDownloadingSizeRestriction == cbDownloadAlart.IsChecked.Value)
                {
                    downloadAlart_changeFlag = false;
                    changeSettingButtonEnable();
                }
            }
        }

        /// <summary>Called when the device code have been changed.</summary>
        /// <param name="sender">Object which is the event target.</param>
        /// <param name="e">Object storing event information.</param>
        private void deviceCode_TextChanged(object sender, RoutedEventArgs e)
        {
            if(!deviceCode_chageFlag)
            {
                // Any difference from the saved code, including case, marks a change. Typing back
                // the saved code clears it.
                if(!string.Equals(Context.Settings.DeviceCode, txtDeviceCode.Text))
                {
                    deviceCode_chageFlag = true;
                    changeSettingButtonEnable();
                }
            }
            else
            {
                if(string.Equals(Context.Settings.DeviceCode, txtDeviceCode.Text))
                {
                    deviceCode_chageFlag = false;
                    changeSettingButtonEnable();
                }
            }
        }

        /// <summary>If at least one setting is changed then enable setting button.</summary>
        private void changeSettingButtonEnable()
        {
            // The button stays enabled while at least one setting differs from its saved value.
            if(deviceCode_chageFlag || networkCheckTime_changeFlag || updateCheckTime_changeFlag ||
                sendOperationLogTime_changeFlag || sendHtmlAppLogTime_changeFlag || contentsSize_changeFlag
                || lineType_changeFlag || downloadAlart_changeFlag || infoDeleteTime_changeFlag)
            {
                this.btnSetting.IsEnabled = true;
            }
            else
            {
                this.btnSetting.IsEnabled = false;
            }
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

        /// <summary>Initialize flag.</summary>
        private void InitFlags()
        {
            deviceCode_chageFlag = false;
            networkCheckTime_changeFlag = false;
            updateCheckTime_changeFlag = false;
            sendOperationLogTime_changeFlag = false;
            sendHtmlAppLogTime_changeFlag = false;
            contentsSize_changeFlag = false;
            lineType_changeFlag = false;
            downloadAlart_changeFlag = false;
            infoDeleteTime_changeFlag = false;
            btnSetting.IsEnabled = false;
        }
        #endregion ClickEvent

        #region Device cose validation process.
        /// <summary>Device code validation.</summary>
        /// <param name="devideCode">String of device code.</param>
        /// <returns>If devideCode is valid then true, otherwise false.</returns>
        public static bool ValidateDevideCode(string devideCode)
        {
            // The checks run in order: empty first, then allowed characters, then length. Each
            // failure shows its own message and stops. Count() counts chars through LINQ.
            if(devideCode == null || devideCode.Count() == 0)
            {
                MessageBox.Show(MessageResources.Failure_No_Device_Code, MessageResources.Title_Confirm);
                return false;
            }

            // Only ASCII letters, digits and # @ _ . - are accepted. The + quantifier also rejects
            // empty input, which the previous check already handles.
            if(!Regex.IsMatch(devideCode, @"^[0-9a-zA-Z#@_.-]+$"))
            {
                MessageBox.Show(MessageResources.Failure_Unsupported_Device_Code, MessageResources.Title_Confirm);
                return false;
            }

            // Codes up to 32 characters are valid. For example, 33 characters fails here even when
            // every character is allowed.
            if(devideCode.Count() > 32)
            {
                MessageBox.Show(MessageResources.Failure_Exceeded_Device_Code, MessageResources.Title_Confirm);
                return false;
            }

            return true;
        }
        #endregion Validation process.

        /// <summary>Display the Keyboard when it got focus.</summary>
        /// <param name="sender">Object whibh is the event target.</param>
        /// <param name="e">Object storing event information.</param>
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            // The on-screen keyboard is shown only when automatic keyboard display is enabled in
            // settings.
            if (this.Context.Settings.IsKeyboardAutoDisplay)
            {
                VirtualKeyboardUtil.TextBox_GotFocus(sender, e);
            }
        }

        /// <summary>Hide the Keyboard when it lost focus.</summary>
        /// <param name="sender">Object whibh is the event target.</param>
        /// <param name="e">Object storing event information.</param>
        private void txt_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.Context.Settings.IsKeyboardAutoDisplay)
            {
                VirtualKeyboardUtil.TextBox_LostFocus(sender, e);
            }
        }

        #region Execute each button

        /// <summary>Called when the button got-connectability is tapped.
        /// Start the connectability check.</summary>
        /// <param name="sender">Button.</param>
        /// <param name="e">Object storing event information.</param>
        private void btnNetWork_Click(object sender, RoutedEventArgs e)
        {
            // The check is only started here. The box reports that processing began, not its
            // result.
            this.Context.UpdateConnectability();
            MessageBox.Show(MessageResources.Info_Start_Process, MessageResources.Title_Confirm);
        }

        /// <summary>Called when the button Content-Update-Check is tapped.
        /// Execute updateCheck by ContentStatusUpdateDaemon cilass.</summary>
        /// <param name="sender">"Check for Update" button.</param>
        /// <param name="e">Object storing event information.</param>
        private void btnUpdateCheck_Click(object sender, RoutedEventArgs e)
        {
            // The daemon runs its update check on demand, independent of the configured interval.
            Context.Service.ContentStatusUpdateDaemon.Execute();
            MessageBox.Show(MessageResources.Info_Start_Process, MessageResources.Title_Confirm);
        }

        /// <summary>Called when the button SendOperation-Log is tapped.
        /// Execute sending by OperationLogSendingDaemon cilass.</summary>
        /// <param name="sender">"Send operation log" button.</param>
        /// <param name="e">Object storing event information.</param>
        private void btnSendOperationLog_Click(object sender, RoutedEventArgs e)
        {
            Context.Service.OperationLogSendingDaemon.Execute();
            MessageBox.Show(MessageResources.Info_Start_Process, MessageResources.Title_Confirm);
        }

        /// <summary>Called when the button SendHtmlApp-Log is tapped.
        /// Execute sending by HtmlAppLogSendingDaemon cilass.</summary>
        /// <param name="sender">"Send log for HTML application" button.</param>
        /// <param name="e">Object storing event information.</param>
        private void btnSendHtmlAppLog_Click(object sender, RoutedEventArgs e)
        {
            Context.Service.HtmlAppLogSendingDaemon.Execute();

            MessageBox.Show(MessageResources.Info_Start_Process, MessageResources.Title_Confirm);
        }
        #endregion

        #region Generate device code
        /// <summary>Evoked when the button to generate device code is tapped.</summary>
        /// <param name="sender">Button.</param>
        /// <param name="e">Object storing event information.</param>
        private void btnGenerateDeviceCode_Click(object sender, RoutedEventArgs e)
        {
            // Assigning Text already raises TextChanged when the value changes.
            txtDeviceCode.Text = EncryptUtil.GenerateDeviceCode();
            // The explicit call makes the flag evaluation independent of whether the event fired.
            // A repeat run is harmless because the flag only flips on a real difference.
            deviceCode_TextChanged(txtDeviceCode, e);
        }
        #endregion

        #region Click For Developer Only
        /// <summary>Called when the button to clean info is tapped. Does nothing.</summary>
        /// <param name="sender">"Cleanup Server Info." button.</param>
        /// <param name="e">Object storing event information.</param>
        private void btnInfoDelete_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Called when the button to download site all is tapped.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private async void btnSiteDownloadAll_Click(object sender, RoutedEventArgs e)
        {
            // The full download needs the server, so it is refused up front while offline.
            if(Context.IsOffline)
            {
                MessageBox.Show(MessageResources.Warn_Connection_Required, MessageResources.Title_Confirm);
                return;
            }

            try
            {
                // Only the total size of the root folder is needed for the confirmation, so the
                // item list is not requested.
                CountOfItemsDto cd = await Context.CreateCmsInterface(null).GetCountOfItemsDto(new CountOfItemsRequest()
                {
                    FolderId = "root",
                    IsListIncluded = false,
                });

                // The formatted size is placed in front of the confirmation text, so the user sees
                // how much will be downloaded.
                MessageBoxResult mbr = MessageBox.Show(NumberUtil.GetFormatSizeString(cd.AmountTotal) + MessageResources.Confirm_Download_With_Size, MessageResources.Title_Confirm, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (mbr != MessageBoxResult.Yes) return;

                // Downloading begins only after the user confirms the size.
                await new BatchDownloadLogic(Context)
                    .RegisterWithDuplicatedCheck(Context, null, null, null, null, true);
            }
            catch (BspfWebException e1)
            {
                // An unauthorized response means the API key needs renewing. If the user agrees,
                // the login page opens and this settings window closes.
                if (e1.IsUnauthorized)
                {
                    if (MessageBox.Show(MessageResources.Confirm_Update_Apikey, MessageResources.Title_Confirm, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;

                    // Move to Login-Page
                    Context.WebViewManager.MoveTo(
                        new WebPageDto(Context)
                        {
                            Url = Context.Server.UrlOfLogin
                        }
                      , true);

                    // Close ApplicationSetting
                    Window.GetWindow(this).Close();
                }
                else
                {
                    Logger.Warn("Failed to begin siteDownloading.", e1);
                    MessageBox.Show(MessageResources.Warn_Dl_Contents_All_Failure, MessageResources.Title_Confirm);
                }
            }
            catch (Exception e1)
            {
                // Any other failure is logged as a warning and reported with a generic download
                // failure message.
                Logger.Warn("Failed to begin siteDownloading.", e1);
                MessageBox.Show(MessageResources.Warn_Dl_Contents_All_Failure, MessageResources.Title_Confirm);
            }
        }

        /// <summary>Called when the button to delete every contents is tapped.</summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private async void btnContentsDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            // Deletion proceeds only on an explicit Yes.
            if (MessageBox.Show(MessageResources.Confirm_Contents_Delete_All, MessageResources.Title_Confirm, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;

            Server s = Context.Server;
            // Without a current server there is nothing to delete from, so the method returns
            // without a message.
            if (s == null) return;

            // All content for this user on this server is deleted.
            await new ContentDeleteLogic(Context).DeleteAll(Context.LoginInfo.UserId, s.Id);
        }

    /// <summary>Called when the checkbox is checked or unchecked.</summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void chkServerConnection_Checked(object sender, RoutedEventArgs e)
        {
            IBspfContext c = this.Context;
            if(c == null) return;
            // The cast unboxes IsChecked, so the checkbox must be two-state. Checked means online,
            // so IsOffline gets the inverse.
            bool isChecked = (bool)chkServerConnection.IsChecked;
            c.Settings.IsOffline = !isChecked;
            // The connectability update is called with true right after the offline flag changes,
            // so the new mode takes effect immediately.
            Context.Service.UpdateConnectability(true);
        }

        /// <summary>Called when the checkbox is checked or unchecked.</summary>
        /// <param name="sender">Object whibh is the event target.</param>
        /// <param name="e">Object storing event information.</param>
        private void chkForceAutoLoginEnabled_Checked(object sender, RoutedEventArgs e)
        {
            IBspfContext c = this.Context;
            if(c == null) return;
            // This is written to settings at once, without waiting for the Settings button.
            bool isChecked = (bool)chkForceAutoLoginEnabled.IsChecked;
            c.Settings.IsForceAutoLoginEnabled = isChecked;
        }

        /// <summary>Called when the checkbox is checked or unchecked.</summary>
        /// <param name="sender">Object whibh is the event target.</param>
        /// <param name="e">Object storing event information.</param>
        private void chkSuppressScriptWarnings_Checked(object sender, RoutedEventArgs e)
        {
          IBspfContext c = this.Context;
          if (c == null) return;
          bool isChecked = (bool)chkSuppressScriptWarnings.IsChecked;
          c.Settings.IsSuppressScriptWarnings = isChecked;
        }

        /// <summary>Called when the button to send application log is tapped.</summary>
        /// <param name="sender">Object whibh is the event target.</param>
        /// <param name="e">Object storing event information.</param>
        private async void btnSendApplicationLog_Click(object sender, RoutedEventArgs e)
        {
            var logic = new ApplicationLogSendingLogic(this.Context);
            // The task starts before the modal box, so sending runs while the message is shown.
            Task<bool> sending = logic.Execute();
            MessageBox.Show(MessageResources.Info_Start_Process, MessageResources.Title_Confirm);

            // The task is awaited after the box closes, so its completion, or any exception, is
            // observed back on this handler.
            await sending;
        }

        /// <summary>Called when the checkbox is checked or unchecked.</summary>
        /// <param name="sender">Object whibh is the event target.</param>
        /// <param name="e">Object storing event information.</param>
        private void chkKeyboardAutoDisplay_Checked(object sender, RoutedEventArgs e)
        {
            IBspfContext c = this.Context;
            if (c == null) return;
            bool isChecked = (bool)chkKeyboardAutoDisplay.IsChecked;
            // This applies immediately and affects txt_GotFocus and txt_LostFocus from the next
            // focus change.
            c.Settings.IsKeyboardAutoDisplay = isChecked;
        }
        #endregion

        /// <summary>Called when the textbox changed.</summary>
        /// <param name="sender">Object whibh is the event target.</param>
        /// <param name="e">Object storing event information.</param>
        private void txtVersionCmsApi_TextChanged(object sender, TextChangedEventArgs e)
        {
            IBspfContext c = this.Context;
            if(c == null) return;
            // Every keystroke is written straight into settings, independent of the change flags
            // and the Settings button.
            c.Settings.VersionCmsApi = this.txtVersionCmsApi.Text;
        }
        #endregion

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

        /// <summary>Choices of the interval combos, in minutes.</summary>
        private List<ApplicationSettingItems> minuteSelectItems = NumberItems(1, 5, 10, 30, 60, 180, 1440);

        /// <summary>Choices of the contents size combo, in megabytes.</summary>
        private List<ApplicationSettingItems> sizeSelectItems = NumberItems(10, 50, 100, 500, 1000);

        /// <summary>Combo items that show their own number.</summary>
        private static List<ApplicationSettingItems> NumberItems(params int[] values)
        {
            return values.Select(v => new ApplicationSettingItems() { Value = v, Name = v.ToString() }).ToList();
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
        /// 変更フラグを初期化する。
        /// </summary>
        private void initFlag()
        {
            // The now-saved level becomes the baseline that later selections are compared with.
            this.initLogLevel = this.Context.Settings.LogLevel.ToLower();
            this.waitModechangeFlag = false;
            this.jnlKeepDayschangeFlag = false;
            this.logLevelchangeFlag = false;
            this.btnJnlKeepDaysSetting.IsEnabled = false;
            this.btnLogLevelSetting.IsEnabled = false;
            this.btnWaitModeSetting.IsEnabled = false;
        }
    }
}
