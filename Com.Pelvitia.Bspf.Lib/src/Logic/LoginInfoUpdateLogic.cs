/*
 * Refreshes login state from the CMS server. A session is created from the session cookie and the
 * settings are fetched. User, tenant, server and tenant-server settings are then stored in the
 * local caches, and the result is built into a LoginUserDto. Update runs that load first, then
 * applies it to the context: server identity, login info and the auto-login setting. It reports
 * whether the user id changed.
 */
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Cms.Dto;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib.Logic
{
    class LoginInfoUpdateLogic : AbsCmsSessionLogic
    {
        /// <summary>
        /// A null cookie makes LoadInfoFromServer do nothing; an empty value loads settings only
        /// and gives a no-login user.
        /// </summary>
        public BspfCookieDto SessionCookie { get; set; }

        public LoginInfoUpdateLogic(IBspfContext context, BspfCookieDto cookie)
            : base(context)
        {
            this.SessionCookie = cookie;
        }

        /// <summary>
        /// Returns true when the signed-in user id differs from the one held before the refresh.
        /// A refresh cancelled by a newer one changes nothing in the context.
        /// </summary>
        public async Task<bool> Update(CancellationToken token)
        {
            // Any failure of the load reaches the caller before the context is touched.
            try
            {
                // Update from web server. If offline, exception will be thrown when execution.
                await LoadInfoFromServer();
            }
            catch (Exception e)
            {
                throw e;
            }
            // Checked after the server call and before any context change, so a superseded refresh
            // throws here and leaves the context as it was.
            token.ThrowIfCancellationRequested();

            // Captured before ChangeLoginInfo replaces it, for the user-changed comparison below.
            var oldInfo = Context.LoginInfo;

            UpdateBspfContextServerInfo(this.Server);

            Context.ChangeLoginInfo(this.LoginInfo);

            var tenant = this.LoginInfo.User.Tenant;
            // Both a missing tenant and a tenant without auto-login permission reset the stored
            // auto-login settings.
            if (tenant == null || !tenant.IsPermitAutoLogin)
            {
                Context.Settings.ResetAutoLoginSettings();
                Logger.Info(string.Format("Auto login is restricted this tenant {0}.", tenant == null ? "NULL" : tenant.Name));
            }
            else
            {
                Logger.Info(string.Format("Auto login is permitted this tenant {0}.", tenant.Name));
                Context.Settings.IsSettingAutoLoginEnabled = true;
            }



            // Users are compared only by UserId, so logging in again as the same user returns
            // false.
            var userChanged = oldInfo.UserId != this.LoginInfo.UserId;
            if (this.LoginInfo.IsLoggedIn)
            {
                Logger.Info("User: " + this.LoginInfo.User.LoginName + ", changed: " + userChanged);
            }
            else
            {
                Logger.Info("User is not logged in. Changed: " + userChanged);
            }

            return userChanged;
        }

        private void UpdateBspfContextServerInfo(Server server)
        {
            Server srv = Context.Server;

            // The context server is filled only while it has no ServerUuid; a server that already
            // has one keeps its values, and a null context server is skipped.
            if (srv != null && string.IsNullOrEmpty(srv.ServerUuid))
            {
                srv.ArchiveKey = server.ArchiveKey;
                srv.ArchiveKeySalt = server.ArchiveKeySalt;
                srv.LoginRequiredFlag = server.LoginRequiredFlag;
                srv.Name = server.Name;
                srv.ServerType = server.ServerType;
                srv.ServerUuid = server.ServerUuid;
            }
        }


        public async Task LoadInfoFromServer()
        {
            if (SessionCookie != null)
            {
                SessionDto session = null;
                SettingDto setting  = null;
              
                try
                {
                    if (string.IsNullOrEmpty(SessionCookie.Value))
                    {
                        Logger.Info("As session_id is null, this is using no login user.");
                    }
                    else
                    {
                        session = await CmsInterface.CreateSession(this.SessionCookie.Value);
                    }
                }
                catch (System.Net.Http.HttpRequestException e) 
                {
                    Logger.Info("Creating session result is failure (" + e.Message + ").");
                } 
                catch (BspfException e)
                {
                    Logger.Info("Creating session result is failure (" + e.Message + ").");
                    // A BspfException aborts the whole load, so settings are not fetched and the
                    // cookie is not marked verified.
                    throw e;
                }
                catch (Com.Velvitia.Lib.Common.Exceptions.WebIOException e)
                {
                    Logger.Info("Creating session result is failure (" + e.StatusCode + " " 
                        + e.StatusDescription + ") [Description: " + e.Message + "]");
                    Logger.Info("Use no login user.");
                } 


                // Every settings failure here is only logged; a null setting makes UpdateSettings
                // return at once.
                try
                {
                    setting = await CmsInterface.GetSettings();
                }
                catch (System.Net.Http.HttpRequestException e)
                {
                    Logger.Info("Getting settings result is failure (" + e.Message + ").");
                }
                catch (BspfException e)
                {
                    Logger.Info("Creating session result is failure (" + e.Message + ").");
                }
                catch (Com.Velvitia.Lib.Common.Exceptions.WebIOException e)
                {
                    Logger.Info("Getting settings result is failure (" + e.StatusCode + " "
                        + e.StatusDescription + ") [Description: " + e.Message + "]");
                }

                UpdateUserAndSetting(session, setting);
              
                // Reached whenever no BspfException escaped, even if session creation failed over
                // the network.
                this.SessionCookie.IsVerified = true;
            }
        }

        private void UpdateUserAndSetting(SessionDto session, SettingDto setting)
        {
            // A missing session or a blank access token both give the no-login user, though
            // settings are still stored.
            if (session == null || string.IsNullOrWhiteSpace(session.AccessToken))
            {
                LoginInfo = LoginUserDto.InstanceNoLogin;
                UpdateSettings(setting);
            }
            else
            {
                User u = session.User;
                // Settings go first so that TenantSetting already points at the cached tenant and
                // server before the user takes them over.
                UpdateSettings(setting, u);
                if (u != null)
                {
                    TenantServerSetting serverSetting = setting == null ? null : setting.TenantSetting;
                    if (serverSetting != null)
                    {
                        u.Tenant = serverSetting.Tenant;
                        u.TenantId = serverSetting.TenantId;
                    }


                    u.LastLoginOnlineAt = DateTime.Now;
                    // The session credentials are stored as the cached user's Password.
                    u.Password = session.Credentials;
                    Context.PersistenceManager.UserCacheManager.RegisterOrUpdateUser(u, true);
                    // Server here may already be the cached portal that UpdateSettings put in its
                    // place.
                    UserServerSetting userSetting = UpdateUserServerSetting(u, Server, session);
                    LoginInfo = new LoginUserDto(u, userSetting, serverSetting);
                    // Only this path marks the login as server-side.
                    LoginInfo.IsServerLoggedIn = true;
                }
                else
                {
                    LoginInfo = LoginUserDto.InstanceNoLogin;
                }
            }
        }

        /// <summary>
        /// Update User server setting
        /// </summary>
        /// <param name="user">user</param>
        /// <param name="server">server</param>
        /// <param name="session">session</param>
        private UserServerSetting UpdateUserServerSetting(User user, Server server, SessionDto session)
        {
            IServerCacheManager man = Context.PersistenceManager.ServerCacheManager;
            // An existing setting for this user and server is reused; otherwise a new one is keyed
            // by their ids. Either way, the API key and expiry are overwritten from the session.
            UserServerSetting setting = man.GetUserServerSetting(user, server);
            if (setting == null)
            {
                setting = new UserServerSetting()
                {
                    UserId = user.Id,
                    ServerId = server.Id,
                };
            }
            setting.ApiKey = session.AccessToken;
            setting.ApiKeyExpiredAt = session.ExpiredAt;
            man.InsertOrUpdate(setting);
            return setting;
        }

        /// <summary>
        /// Check availability of updated setting.
        /// </summary>
        /// <param name="setting">SettingDto</param>
        /// <param name="u">User</param>
        private void UpdateSettings(SettingDto setting, User u = null)
        {
            if (setting == null)
            {
                return;
            }


            Tenant tenant = setting.CurrentTenant;

            // The user's tenant replaces the settings' tenant when the settings have none or the
            // TenantUuid matches. With a different TenantUuid, the settings' tenant is kept.
            if (u != null && u.Tenant != null)
            {
                // use the user's tenant when there is no current tenant or it is the same tenant.
                if (tenant == null)
                {
                    tenant = u.Tenant;
                }
                else if (tenant.TenantUuid == u.Tenant.TenantUuid)
                {
                    tenant = u.Tenant;
                }
            }
            IUserCacheManager uman = Context.PersistenceManager.UserCacheManager;

            if (tenant != null)
            {
                // The instance returned by the cache replaces the one from the settings.
                tenant = uman.RegisterOrUpdateTenant(tenant);
                setting.CurrentTenant = tenant;
            }

            Server curServer = setting.CurrentPortal;
            if (curServer != null)
            {
                curServer = Context.PersistenceManager.ServerCacheManager.InsertOrUpdate(curServer);
                setting.CurrentPortal = curServer;
                // On a same-origin match this logic's Server becomes the cached portal. That
                // affects UpdateBspfContextServerInfo and UpdateUserServerSetting later.
                if (Server != null && Server.IsSameOrigin(curServer.Origin))
                {
                    Server = curServer;
                }
            }

            // The tenant-server setting is only rebound when both a server and a tenant are known.
            if (curServer == null || tenant == null)
            {
                return;
            }

            TenantServerSetting tenantServerSetting = setting.TenantSetting;
            if (tenantServerSetting == null)
            {
                return;
            }

            // Objects, ids and UUIDs are taken from the cached server and tenant, so the saved
            // record points at stored rows.
            tenantServerSetting.Server = curServer;
            tenantServerSetting.Tenant = tenant;
            tenantServerSetting.ServerId = curServer.Id;
            tenantServerSetting.TenantId = tenant.Id;
            tenantServerSetting.ServerUuid = curServer.ServerUuid;
            tenantServerSetting.TenantUuid = tenant.TenantUuid;

            // update
            setting.TenantSetting = uman.CreateOrUpdateTenantServerSetting(tenantServerSetting);
        }


    }
}
