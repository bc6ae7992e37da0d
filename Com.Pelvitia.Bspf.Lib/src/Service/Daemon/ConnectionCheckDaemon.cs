/*
 * Periodically checks whether the configured server can be reached, using a CMS interface call
 * with a five-second timeout, and records the result as the online state. When the server returns
 * fresh info, that info is cached. Unless told not to, it then tests the access token with a small
 * request. OnTimer skips a tick while the `_checking` flag shows a check in progress.
 * UpdateConnectionStatus raises ConnectionStatusUpdated from its outer finally, so the event fires
 * on every call, even in offline mode. If the token is rejected as unauthorized, it is remembered
 * so later checks skip it, and an API-key update message is sent.
 */
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib.Service.Daemon
{
	public class ConnectionCheckDaemon : AbsBspfTimerDaemon {
		private static log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(ConnectionCheckDaemon));

		public event EventHandler ConnectionStatusUpdated;

		protected virtual void OnConnectionStatusUpdated(EventArgs e) {
			if(this.ConnectionStatusUpdated != null)
				this.ConnectionStatusUpdated(this, e);
		}

		public override int InitialInterval {
			// The setting is in seconds and the timer takes milliseconds, so a setting of 30 gives
			// 30000.
			get { return this.Context.Settings.IntervalServerConnectionCheckSecond * 1000; }
		}

		private bool _online;

		public virtual bool IsOnline {
			// Offline mode wins over the stored flag, so this reads false while offline whatever
			// the last check found.
			get { return !this.IsOfflineMode && this._online; }
			protected set { this._online = value; }
		}
		public virtual bool IsOfflineMode {
			get { return ServiceMain.Setting.IsOffline; }
		}
		public virtual bool IsCheckAtLeastOnce { get; private set; }
		private volatile bool _checking = false;

		protected async override void OnTimer(Object state)
		{
			// Ticks that arrive while a check is running are dropped rather than queued.
			if(this._checking) return;
			await this.UpdateConnectionStatus();
		}

		public async Task<bool> UpdateConnectionStatus(bool apikeyCheck = true)
		{
			try
			{
				// This early return still passes through the outer finally, so the status event is
				// raised.
				if(this.IsOfflineMode) return false;
				try
				{
					this._checking = true;
					var sv = this.ServiceMain.ContextMain.Server;
					if(sv == null)
					{
						Logger.Info("The server is not set.");
						return false;
					}
					var cmsIf = this.ServiceMain.ContextMain.CreateCmsInterface(sv);
					// Five seconds keeps an unreachable server from holding up the check.
					cmsIf.Timeout = new TimeSpan(0,0,5);
					var newSv = await cmsIf.CheckServer();
					if(newSv != null)
					{
						this.UpdateServerInfo(newSv);
					}

					this.IsOnline = true;
					Logger.Info(string.Concat("Connecting to the server is success. (", sv.Origin, ")"));
					if(apikeyCheck)
					{
						// CheckApikey is async void and not awaited, so this method may return
						// before the token test finishes, and that test's errors never reach the
						// catch below.
						this.CheckApikey(cmsIf);
					}
				}
				catch(Exception ex2)
				{
					Logger.Info(string.Concat("Connecting to the server is failed. (", ex2.Message ,")"));
					this.IsOnline = false;
				}
				finally
				{
					this._checking = false;
				}
				// Read after the inner finally, so it reflects whether the probe succeeded or
				// failed.
				return this.IsOnline;
			}
			finally
			{
				this.IsCheckAtLeastOnce = true;
				try
				{
					this.OnConnectionStatusUpdated(new EventArgs());
				}
				catch{}
			}
		}

		private void UpdateServerInfo(Server newSv)
		{
			var contextMain = this.Context;
			contextMain.PersistenceManager.ServerCacheManager.InsertOrUpdate(newSv);

			//SSOチェック
			var sv = contextMain.Server;
			// The new info is cached in full, but only SsoTarget is copied onto the in-memory
			// server object.
			if(sv.SsoTarget != newSv.SsoTarget)
			{
				sv.SsoTarget = newSv.SsoTarget;
			}
		}

		private async void CheckApikey(ICmsInterface cmsIf)
		{
			var contextMain = this.Context;
			// The token test runs only for a logged-in user with a non-empty access token.
			if(contextMain.LoginInfo.IsLoggedIn && !(string.IsNullOrEmpty(contextMain.LoginInfo.AccessToken)))
			{
				if(IsAccessTokenInvalid(cmsIf))
				{
					ConnectionCheckDaemon.Logger.Debug("AccessToken is expired so check is skipped.");
					return ;
				}
			}
			else
			{
				return ;
			}

			try
			{
				// A new-arrivals request on the root folder is used as the probe; an unauthorized
				// response means the token was rejected.
				await cmsIf.GetNewArrivals(new Content{ContentUuid = "f-root", ContentTypeAsContentType = Persistence.CDef.ContentType.Folder});
			}
			catch(BspfWebException ex)
			{
				if(ex.IsUnauthorized)
				{
					//ステータスが変わる瞬間のスレッド遅延で、logout した良性のアクセストークンが残る場合があり回避
					this._expiredAccessToken = cmsIf.AccessToken;
					// Falls back to the login token when the interface holds none.
					if(this._expiredAccessToken == null) this._expiredAccessToken = this.Context.LoginInfo.AccessToken; //上書きされてる
						
					ConnectionCheckDaemon.Logger.Info("APIKey is unavailable.");
					this.ServiceMain.SendBspfMessage(new BspfMessageArgs(this.Context, BspfMessageArgs.MSG_UPDATE_APIKEY, null));
				}
			}
			catch(Exception ex2)
			{
				ConnectionCheckDaemon.Logger.Warn("Unexpected error has occurred in checking APIKey.",ex2);
			}
		}

		private string _expiredAccessToken;

		private bool IsAccessTokenInvalid(ICmsInterface cmsIf)
		{
			var at = cmsIf.AccessToken;
			if(at == null) at = this.Context.LoginInfo.AccessToken;
			// A match means this token was already reported as rejected, so it is not tested
			// again.
			return at == this._expiredAccessToken;
		}
	}
}
