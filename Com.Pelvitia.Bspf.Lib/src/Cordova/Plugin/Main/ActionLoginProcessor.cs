/*
 * Carries out the "login" plugin action against the local user cache, with no server round trip.
 * It checks the credentials and, on success, builds the login state from the user's server and
 * tenant settings and installs it on the shared context. It then updates the auto-login settings,
 * records the offline login time, and finally requires the cached start-page folder to exist.
 * Failures are returned as response status codes, not thrown.
 */
using System;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using log4net;
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Exceptions;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Util;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Main
{
  public class ActionLoginProcessor : AbsActionProcessor
  {
    private static readonly ILog Logger = LogManager.GetLogger(typeof (ActionLoginProcessor));

    public override string Name
    {
      get
      {
        return "login";
      }
    }

    public override async Task<IActionResponse> ExecuteAsync(string callbackId, string args)
    {
      BasicActionArgument<ActionLoginProcessor.LoginArgument> arg = PluginUtil.ParseCommandOption<ActionLoginProcessor.LoginArgument>(args);
      ActionLoginProcessor.Logger.Info(string.Format("Try login login name is '{0}'.", arg.Argument.LoginName));
      User user = null;
      try
      {
        // A LoginFailureException carries its own status code, which is cast straight to the
        // response code enum; a null user is the separate "not found" case handled below.
        user = await this.Context.PersistenceManager.UserCacheManager.TryLogin(arg.Argument.LoginName, arg.Argument.Password);
      }
      catch (LoginFailureException ex)
      {
        return new BasicActionResponse<object>(arg)
        {
          Status = new ActionResponseStatus()
          {
            Code = (ActionResponseStatusCode) ex.StatusCode,
            Message = ex.Message
          }
        };
      }
      if (user == null)
      {
        ActionLoginProcessor.Logger.Warn("Login failure as user not found from the input information.");
        return new BasicActionResponse<object>(arg)
        {
          Status = new ActionResponseStatus()
          {
            Code = ActionResponseStatusCode.STATUS_CODE_FAILED_AUTH,
            Message = "Login name or password is invalidate."
          }
        };
      }
      ActionLoginProcessor.Logger.Info(string.Format("Offline login (user: {0}).", user.LoginName));
      UserServerSetting userServerSetting = this.Context.PersistenceManager.ServerCacheManager.GetUserServerSetting(user, this.Context.Server);
      TenantServerSetting serverSetting = this.Context.PersistenceManager.UserCacheManager.SelectTenantServerSetting(user.TenantId.Value, this.Context.Server.Id, true);
      // The tenant is filled in from the tenant server setting only when the user has none, so
      // UpdateSettings can read it through the login info.
      if (serverSetting != null && user.Tenant == null)
        user.Tenant = serverSetting.Tenant;
      LoginUserDto loginUserDto = new LoginUserDto(user, userServerSetting, serverSetting);
      // The login info must change before UpdateSettings, which reads the tenant from
      // context.LoginInfo.
      this.Context.ChangeLoginInfo(loginUserDto);
      this.UpdateSettings(this.Context);
      user.LastLoginOfflineAt = System.DateTime.Now;
      // The user's offline login time is saved here, before the start-page check.
      this.Context.PersistenceManager.UserCacheManager.RegisterOrUpdateUser(user, false);
      // The start page is looked up as a folder UUID built from the server's start-page content
      // ID. If it is not cached, the login is reported as an auth failure, even though the context
      // login info and the stored user have already been updated.
      Content contentEntity = this.Context.PersistenceManager.ContentCacheManager.GetContent(ContentUtil.GetUuidOfFolder(this.Context.Server.ContentIdOfStartPage), loginUserDto, this.Context.Server.Id);
      if (contentEntity == null)
      {
        ActionLoginProcessor.Logger.Info("Top page cache is not found.");
        return new BasicActionResponse<object>(arg)
        {
          Status = new ActionResponseStatus()
          {
            Code = ActionResponseStatusCode.STATUS_CODE_FAILED_AUTH,
            Message = "Offline top page is null so offline login result is failure."
          }
        };
      }
      // A response with no explicit status signals success.
      return new BasicActionResponse<object>(arg);
    }

    /// <summary>
    /// Derives the auto-login setting from the current login. With no login, auto-login is switched
    /// off. If the tenant permits auto-login, it is switched on. A missing tenant or one that
    /// forbids it resets all auto-login settings.
    /// </summary>
    private void UpdateSettings(IBspfContext context)
    {
      LoginUserDto loginInfo = context.LoginInfo;
      IBspfSettings settings = context.Settings;
      if (loginInfo == null)
      {
        settings.IsSettingAutoLoginEnabled = false;
      }
      else
      {
        Tenant tenant = loginInfo.Tenant;
        if (tenant != null)
        {
          if (tenant.IsPermitAutoLogin)
          {
            settings.IsSettingAutoLoginEnabled = true;
            return;
          }
        }
        settings.ResetAutoLoginSettings();
      }
    }

    [DataContract]
    protected class LoginArgument
    {
      [DataMember(Name = "loginName")]
      public string LoginName { get; set; }

      [DataMember(Name = "password")]
      public string Password { get; set; }
    }
  }
}
