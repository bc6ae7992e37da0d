using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Com.Pelvitia.Bspf.Lib.Cordova.Plugin;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using log4net;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Main
{
    /// <summary>
    /// Processes moveToOnlineLogin action.
    /// </summary>
    public class ActionMoveToOnlineLoginProcessor : AbsActionProcessor
    {
        /// <summary>
        /// The action name.
        /// </summary>
        public const string ActionName = "moveToOnlineLogin";

        private static ILog Logger = LogManager.GetLogger(typeof(ActionMoveToOnlineLoginProcessor));

        /// <summary>
        /// Supported argument.
        /// </summary>
        [DataContract]
        protected class MoveToOnlineLoginArgument
        {
            /// <summary>
            /// Network connectivity is checked if the value is true.
            /// </summary>
            [DataMember(Name = "withConnectionCheck")]
            public bool WithConnectionCheck { get; set; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public override string Name
        {
            get
            {
                return ActionName;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is multi processable.
        /// </summary>
        /// <value><c>true</c> if this instance is multi processable; otherwise, <c>false</c>.</value>
        public override bool IsMultiProcessable
        {
            get
            {
                // Not multi-processable: each call may refresh connectivity and navigate the web
                // view.
                return false;
            }
        }

        /// <summary>
        /// Executes the asynchronous native method with the command.
        /// </summary>
        /// <remarks>
        /// Moves to online login page. 
        /// </remarks>
        /// <param name="callbackId">The callback identifier.</param>
        /// <param name="args">The command string.</param>
        /// <returns>
        /// MoveToOnlineLoginArgument resultant command.
        /// If off-line, returns STATUS_CODE_FAILED_BAD_GATEWAY. Reloading page performs off-line login.
        /// </returns>
        override public async Task<IActionResponse> ExecuteAsync(string callbackId, string args)
        {
            // The argument object is optional, so a command without it skips the connectivity
            // refresh and relies on the offline state already held by the context.
            BasicActionArgument<MoveToOnlineLoginArgument> arg = PluginUtil.ParseCommandOption<MoveToOnlineLoginArgument>(args);

            bool checkNetwork = arg.Argument != null && arg.Argument.WithConnectionCheck;
            if (checkNetwork)
            {
                // Refreshes the connectivity state before it is read below, so the offline
                // decision reflects the network now rather than the last known state.
                await Context.Service.UpdateConnectability(true);
            }
            // The result depends only on IsOffline; requesting the check changes the outcome only
            // through the refresh above.
            if ((checkNetwork || Context.IsOffline ) &&  Context.IsOffline)
            {
                // Offline callers get a bad-gateway status instead of navigation; reloading the
                // page then performs the offline login.
                Logger.Warn("moveToOnlineLogin failed as offline.");
                return new BasicActionResponse<object>(args)
                {
                    Status = new ActionResponseStatus()
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_BAD_GATEWAY,
                        Message = "Offline."
                    }
                };
            }
            // Navigation happens only when online, and the success response is built after it
            // completes.
            await Context.WebViewManager.MoveToServerLoginPage(null);
            return new BasicActionResponse<object>(arg);
        }
    }
}
