/*
 * Returns the current user's profile to the HTML app. When the login info reports a logged-in
 * user, the fields are copied from that user and the tenant UUID is converted to the CMS id form.
 * Otherwise a placeholder result is returned with empty names and an empty attribute list. In both
 * branches, IsLoggedIn is read again from the context's login info.
 */
using System.Runtime.Serialization;
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Cordova.Plugin.HtmlApp;
using Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Main;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Util;
using log4net;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.HtmlApp
{
    public class HtmlAppUserActionProcessor : AbsHtmlAppActionProcessor
    {
        [DataContract]
        internal class UserActionResult
        {
            [DataMember(Name = "login")] public string Login;
            [DataMember(Name = "name")] public string Name;
            [DataMember(Name = "nameKana")] public string NameKana;
            [DataMember(Name = "email")] public string Email;
            /// <summary>
            /// Nullable, so a user without a group or role gets null for these ids instead of 0.
            /// </summary>
            [DataMember(Name = "groupId")] public int? GroupId;
            [DataMember(Name = "groupName")] public string GroupName;
            [DataMember(Name = "groupCode")] public string GroupCode;
            [DataMember(Name = "roleId")] public int? RoleId;
            [DataMember(Name = "roleName")] public string RoleName;
            [DataMember(Name = "roleCode")] public string RoleCode;
            [DataMember(Name = "state")] public string State;
            [DataMember(Name = "tenantId")] public string TenantId;
            [DataMember(Name = "isLoggedIn")] public bool IsLoggedIn;

            /// <summary>
            /// Carries the user's attributes as JSON text rather than a nested object, with "[]"
            /// standing for none.
            /// </summary>
            [DataMember(Name = "attributesString")]
            public string AttributesString;
        }

        public override string Name
        {
            get { return "user"; }
        }

        public override bool IsAsync
        {
            get { return false; }
        }

        public override IActionResponse Execute(string callbackId, string args)
        {
            // ActionArgument の解析
            var actionArgument = PluginUtil.ParseCommandOption<object>(args);
            var loginInfo = Context.LoginInfo;
            // This branch decides whether any user data is exposed; loginInfo.User is touched only
            // when logged in.
            if (loginInfo.IsLoggedIn)
            {
                var user = loginInfo.User;
                // The tenant may be null, and then TenantId is returned as null; otherwise the
                // tenant UUID is converted to its CMS id form.
                var tenant = user.Tenant;

                // これは HTMLAPP に返すために、CMSのID形式で返す
                // （逆に HTMLAPP から飛んできた引数を登録に使う時には、Entity が受け取る GUID形式となる点は注意。）
                var result = new HtmlAppActionResponse<UserActionResult>(actionArgument)
                {
                    Result = new UserActionResult
                    {
                        Login = user.LoginName,
                        Name = user.Name,
                        NameKana = user.NameKana,
                        Email = user.Email,
                        GroupId = user.GroupId,
                        GroupCode = user.GroupCode,
                        GroupName = user.GroupName,
                        RoleId = user.RoleId,
                        RoleCode = user.RoleCode,
                        RoleName = user.RoleName,
                        State = user.State,
                        TenantId = tenant == null ? null :Tenant.GetIdInCmsFromUuid(tenant.TenantUuid),
                        IsLoggedIn = Context.LoginInfo.IsLoggedIn,
                        AttributesString = string.IsNullOrEmpty(user.AttributesJson) ? "[]" : user.AttributesJson,
                    },
                };
                // An empty or null AttributesJson is sent as "[]", so the app always receives an
                // array text.
                return result;
            }
            else
            {
                // The logged-out reply sets login and names to empty strings. Email, group, role,
                // state and tenant fields keep their null defaults, and AttributesString is "[]".
                var result = new HtmlAppActionResponse<UserActionResult>(actionArgument)
                {
                    Result = new UserActionResult
                    {
                        Login = string.Empty,
                        Name = string.Empty,
                        NameKana = string.Empty,
                        IsLoggedIn = Context.LoginInfo.IsLoggedIn,
                        AttributesString = "[]",
                    },
                };
                return result;
            }
        }
    }
}
