/*
 * Supplies the HTML app with an SSO token taken from the browser's HttpOnly cookies. The cookie
 * origin is the tenant's IdP URL from the login info. When no origin is known, or no cookies come
 * back, the token in the result is null.
 */
using System;
using System.Runtime.Serialization;
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Util;
using log4net;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.HtmlApp
{
    public class HtmlAppSSOTokenActionProcessor : AbsHtmlAppActionProcessor
    {
        /// <summary>
        /// ログ．
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof (HtmlAppSSOTokenActionProcessor));

        public override string Name
        {
            get { return "ssoToken"; }
        }

        public override bool IsAsync
        {
            get { return false; }
        }

        public override IActionResponse Execute(string callbackId, string args)
        {
            // ActionArgument の解析
            BasicActionArgument<object> actionArgument = PluginUtil.ParseCommandOption<object>(args);

            // Cookieを取得
            string cookieOrigin = Context.LoginInfo != null && Context.LoginInfo.Tenant != null ? Context.LoginInfo.Tenant.IdpUrl : "";
            Logger.Debug("cookie origin : " + cookieOrigin);
            string allCookies = null;
            // A blank or whitespace origin skips the browser call entirely, leaving allCookies
            // null.
            if (!String.IsNullOrWhiteSpace(cookieOrigin))
            {
                allCookies = Context.WebViewManager.Browser.GetCookiesHttpOnly(cookieOrigin);
            }

            // ssoTokenを取得
            string ssoToken = null;
            if (!String.IsNullOrWhiteSpace(allCookies))
            {
                // Cookies arrive as one "name=value; name=value" string and are split on ';' only.
                foreach (var item in allCookies.Split(';'))
                {
                    // This is a prefix match on the trimmed item, so any cookie whose name starts
                    // with this text counts, and if several match, the last one wins. The value
                    // keeps everything after the first '=', so "X=ab=c" yields "ab=c".
                    if (item.Trim().StartsWith("FJMOBILESUITEID"))
                    {
                        // Takes all the text after the first '='; an item with no '=' throws
                        // IndexOutOfRange.
                        ssoToken = item.Split(new[] { '=' }, 2)[1];
                    }
                }
            }

            // 結果を作る
            var result = new HtmlAppActionResponse<SSOTokenResult>(actionArgument)
            {
                Result = new SSOTokenResult
                {
                    ssotoken = ssoToken,
                }
            };
            return result;
        }

        /// <summary>
        /// Serialized with the single member "token".
        /// </summary>
        [DataContract]
        public class SSOTokenResult
        {
            [DataMember(Name = "token")] public string ssotoken;
        }
    }
}
