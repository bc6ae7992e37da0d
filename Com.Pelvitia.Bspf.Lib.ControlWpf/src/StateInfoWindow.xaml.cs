/*
 * Fills the window's text boxes with the current user's identity, login times, state and API key,
 * all read from an IBspfContext. Calling Initialize again with no argument refreshes the display
 * from the context already stored.
 */
using System;
using System.Windows;
using Com.Pelvitia.Bspf.Lib;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf
{
    public partial class StateInfoWindow : Window
    {
        public IBspfContext Context { get; private set; }

        public StateInfoWindow()
        {
            InitializeComponent();
        }

        public StateInfoWindow(IBspfContext c) : this()
        {
            Initialize(c);
        }

        /// <summary>
        /// A non-null argument replaces the stored Context, and null reuses the one stored before.
        /// If no context was ever given, the method returns and leaves every text box unchanged.
        /// </summary>
        public void Initialize(IBspfContext c = null)
        {
            if (c != null) { this.Context = c; }
            if (this.Context == null) { return; }
            c = this.Context;
            User user = c.LoginInfo.User;
            // When User or ServerSetting is null, those text boxes keep their previous values, but
            // txtUrl is still set.
            if (user != null)
            {
                txtUserBaseInfo.Text = $"{user.Id}, {user.UserUuid}, {user.LoginName}, {(c.LoginInfo.IsServerLoggedIn ? "サーバログイン" : "端末ログイン")}";
                txtUserLoginInfo.Text = $"Online: {user.LastLoginOnlineAt}, Offline: {user.LastLoginOfflineAt}, 有効期限: {user.ValidPeriodEndAt}";
                // Availability is checked against the local DateTime.Now at the time of the call
                // and is not updated later.
                txtState.Text = $"{user.State}, {user.RoleId}, {user.GroupId}, {(user.IsAvailable(DateTime.Now) ? "ログイン可" : "ログイン不可")}";
            }
            UserServerSetting s = c.LoginInfo.ServerSetting;
            if (s != null)
            {
                txtToken.Text = $"{s.ApiKey}, {s.ApiKeyExpiredAt}";
            }
            txtUrl.Text = $"{c.Url}";
        }
    }
}
