/*
 * Handles the "requestLogin" action from the HTML app by sending a BspfMessage through the
 * context's service. The "view" argument chooses which message is sent. Execute first requires the
 * context to be online and the login info to report a server login. Otherwise it returns a
 * bad-gateway status with "Offline." and sends nothing. A view of "1" sends
 * MSG_REQUEST_LOGIN_SERVER_NOLOAD and "0" sends MSG_REQUEST_LOGIN_SERVER. Any other value, a null
 * view or a missing argument returns invalid parameters. After a message is sent, the response
 * carries the integer result 0.
 */
using System;
using System.Runtime.Serialization;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity.Log;
using Com.Pelvitia.Bspf.Lib.Util;
using CDef = Com.Pelvitia.Bspf.Lib.Persistence.CDef;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.HtmlApp
{
    public class HtmlAppRequestLoginActionProcessor : AbsHtmlAppActionProcessor
    {
        /// <summary>
        /// Compared with the "view" argument by exact string equality, so "01" or " 1" match
        /// neither constant.
        /// </summary>
        private const string CONTENT_NOLOAD = "1";
        private const string CONTENT_LOAD = "0";

        public override string Name
        {
            get { return "requestLogin"; }
        }

        public override bool IsAsync
        {
            get
            {
                return false;
            }
        }
        public override IActionResponse Execute(string callbackId, string args)
        {
            var option = PluginUtil.ParseCommandOption<HtmlAppRequestLoginArgs>(args);
            // Both conditions must hold to continue, so being online without a server login still
            // gives the "Offline." response.
            if (this.Context.IsOnline == false
                || this.Context.LoginInfo.IsServerLoggedIn == false)
            {
                return new BasicActionResponse<object>(option)
                {
                    Status = new ActionResponseStatus
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_BAD_GATEWAY,
                        Message = "Offline."
                    }
                };
            }
            if (option.Argument != null
                && CONTENT_NOLOAD.Equals(option.Argument.View))
            {      
                Context.Service.SendBspfMessage(new BspfMessageArgs(Context, BspfMessageArgs.MSG_REQUEST_LOGIN_SERVER_NOLOAD, null));
            } 
            else if (option.Argument != null
                && CONTENT_LOAD.Equals(option.Argument.View))
            {
                Context.Service.SendBspfMessage(new BspfMessageArgs(Context, BspfMessageArgs.MSG_REQUEST_LOGIN_SERVER, null));
            }
            else
            {
                return new BasicActionResponse<object>(option)
                {
                    Status = new ActionResponseStatus
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_INVALID_PARAMS,
                        Message = "Invalid Parameters"
                    }
                };
            }

            // This point is reached only after one of the two messages has been sent.
            var res = new HtmlAppActionResponse<int>(option);
            res.Result = 0;

            return res;
        }

        [DataContract]
        internal class HtmlAppRequestLoginArgs
        {
            [DataMember(Name = "view")]
            public string View { get; set; }
        }


    }
}
