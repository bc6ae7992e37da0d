/*
 * Handles the "checkConnectability" plugin action by reporting whether the app is online, taken
 * either from the context's cached flag or from a fresh check through the service. The result
 * carries both isOnline and isOffline, with isOffline always the negation of isOnline.
 */
using log4net;
using System;
using System.Threading.Tasks;

using System.Runtime.Serialization;
using Com.Pelvitia.Bspf.Lib.Logic;
using Com.Pelvitia.Bspf.Lib.Persistence;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Dto;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Main
{
    public class ActionCheckConnectabilityProcessor : AbsActionProcessor
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ActionCheckConnectabilityProcessor));

        public override String Name
        {
            get
            {
                return "checkConnectability";
            }
        }

        public override async Task<IActionResponse> ExecuteAsync(String callbackId, String args)
        {
            BasicActionArgument<CheckConnectabilityArgument> parsedArgs = PluginUtil.ParseCommandOption<CheckConnectabilityArgument>(args);
            CheckConnectabilityArgument arg = parsedArgs.Argument;
            bool checkOnline;
            // Only an argument with useCache true skips the live check; a null argument or
            // useCache false calls UpdateConnectability(true) and awaits its answer.
            if (null != arg && arg.UseCache)
            {
                checkOnline = this.Context.IsOnline;
            }
            else
            {
                checkOnline = await this.Context.Service.UpdateConnectability(true);
            }

            bool isOnline = checkOnline;
            BasicActionResponse<CheckConnectabilityResult> result = new BasicActionResponse<CheckConnectabilityResult>(parsedArgs);
            result.Result = new CheckConnectabilityResult()
            {
                IsOnline = isOnline
            };
            return result;
        }

        [DataContract]
        protected class CheckConnectabilityArgument
        {
            /// <summary>
            /// A false value, the default here, means the caller gets a fresh connectability check.
            /// </summary>
            [DataMember(Name = "useCache")]
            public Boolean UseCache { get; set; } = false;
        }

        [DataContract]
        internal class CheckConnectabilityResult
        {
            [DataMember(Name ="isOnline")]
            public bool IsOnline { get; set; }

            /// <summary>
            /// Serialized alongside isOnline; for example, IsOnline false yields isOffline true,
            /// and the empty setter ignores any assigned value.
            /// </summary>
            [DataMember(Name ="isOffline")]
            public bool IsOffline
            {
                get { return !this.IsOnline; }
                private set { }
            }
        }
    }
}
