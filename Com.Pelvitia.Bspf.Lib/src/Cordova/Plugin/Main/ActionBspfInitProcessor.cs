/*
 * Handles the "bspfInit" plugin action by parsing the incoming arguments, optionally applying a
 * post-login session update, and then reporting the current offline flag, the logged-in user and
 * whether any top page is cached for the current server. The session update runs only when the
 * argument marks a post-login, non-local call and the current URL is a non-local page on the same
 * origin as the current server. In that case the session ID is stored as a cookie through the task
 * manager, cleanup logic runs, and the content status daemon is started without being awaited. A
 * BspfException with status 429 becomes a too-many-requests message instead of failing the action.
 */
using log4net;
using System;
using System.Threading.Tasks;

using System.Runtime.Serialization;
using Com.Pelvitia.Bspf.Lib.Logic;
using Com.Pelvitia.Bspf.Lib.Persistence;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Util;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Main
{
    public class ActionBspfInitProcessor : AbsActionProcessor
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ActionBspfInitProcessor));

        public override String Name
        {
            get
            {
                return "bspfInit";
            }
        }

        public override async Task<IActionResponse> ExecuteAsync(String callbackId, String args)
        {
            // When Argument is null, all post-login processing is skipped and only the current
            // state is reported.
            BasicActionArgument<BspfInitArgument> parsedArgs = PluginUtil.ParseCommandOption<BspfInitArgument>(args);

            if (parsedArgs.Argument != null)
            {
                try
                {
                    await this.ProcessArgument(parsedArgs.Argument);
                }
                catch (BspfException e)
                {
                    // Status 429 is reported to the page as a message, and execution continues to
                    // build a normal result from whatever login state the context holds.
                    if (e.StatusCode == 429)
                    {
                        Context.Service.SendBspfMessage(new BspfMessageArgs(this.Context, BspfMessageArgs.MSG_LOGIN_USER_TOO_MANY_REQUESTS, null));
                    }
                    else
                    {
                        // Any other BspfException ends the action here, so no result is built.
                        throw e;
                    }
                }
            }

            LoginUserDto loginInfo = this.Context.LoginInfo;
            BspfInitResult result = new BspfInitResult();
            result.OfflineFlag = this.Context.IsOffline;
            // User is filled only for a logged-in user and otherwise stays null in the response.
            if (loginInfo.IsLoggedIn)
            {
                result.User = loginInfo.User;
            }

            result.IsAnyTopPageAvailable = this.Context.PersistenceManager.ContentCacheManager.IsAnyTopPageAvailable(this.Context.Server);

            BasicActionResponse<BspfInitResult> response = new BasicActionResponse<BspfInitResult>(parsedArgs);
            response.Result = result;
            return response;
        }

        /// <summary>
        /// Of these members, only SessionId, IsAfterLoggedIn and IsLocal are read in this class.
        /// </summary>
        [DataContract]
        internal class BspfInitArgument
        {
            [DataMember(Name = "sessionId")]
            public String SessionId { get; set; }

            [DataMember(Name = "afterLoggedIn")]
            public bool IsAfterLoggedIn { get; set; }

            [DataMember(Name = "pageContentId")]
            public String PageContentId { get; set; }

            [DataMember(Name = "type")]
            public String Type { get; set; }

            [DataMember(Name = "isLocal")]
            public bool IsLocal { get; set; }
        }

        [DataContract]
        internal class BspfInitResult
        {
            /// <summary>
            /// Env is created up front so the "env" member is always a non-null object.
            /// </summary>
            public BspfInitResult()
            {
                this.Env = new BspfInitEnvironment();
            }

            [DataMember(Name = "user")]
            public User User { get; set; }

            [DataMember(Name = "isAnyTopPageAvailable")]
            public bool IsAnyTopPageAvailable { get; set; }

            [DataMember(Name = "offlineFlag")]
            public bool OfflineFlag { get; set; }

            [DataMember(Name = "env")]
            public BspfInitEnvironment Env { get; set; }
        }

        [DataContract]
        internal class BspfInitEnvironment
        {
            /// <summary>
            /// IsDebug always reports false, and the empty private setter discards any value
            /// assigned to it.
            /// </summary>
            [DataMember(Name = "isDebug")]
            public bool IsDebug
            {
                get
                {
                    return false;
                }

                private set
                {
                }
            }
        }

        private async Task ProcessArgument(BspfInitArgument opt)
        {
            // Both conditions are required; for example, afterLoggedIn true with isLocal true does
            // nothing.
            if (opt.IsAfterLoggedIn && !opt.IsLocal)
            {
                String uri = this.Context.Url.ToString();
                if (!(PathUtil.IsLocalPage(uri) || PathUtil.IsLocalServerPage(uri)))
                {
                    // 現在表示しているページが外部サーバーの場合、BSPFページに遷移した場合しかここは処理されないのでエラーになる可能性がある。
                    // そのためBSPFサーバーにアクセスしている時のみチェックを行う。
                    if (this.Context.Server.IsSameOrigin(uri))
                    {
                        // ログイン後に遷移しました
                        await this.PorcessAfterLoggedIn(opt);
                    }
                }
            }
        }

        private async Task PorcessAfterLoggedIn(BspfInitArgument opt)
        {
            // ログインユーザーのセッションIDとして取得したセッションIDを新しい値に更新する。
            String sessionId = opt.SessionId;
            await this.ProcessSessionId(sessionId);
        }

        private async Task ProcessSessionId(String sessionId)
        {
            String origin = this.Context.Url.ToString();
            Server origServer = this.Context.Server;
            // Guards against a null server or URL and requires the URL text to begin with the
            // server's Origin string.
            if (origServer != null && origin != null && origin.StartsWith(origServer.Origin))
            {
                ITaskManager manager = this.Context.TaskManager;
                // The new session ID is stored as the "_session_id" cookie for the current URL.
                await manager.ExecuteLoginInfoUpdate(new BspfCookieDto() { Key = "_session_id", Value = sessionId, Origin = origin });
                // Failure of the update is detected through getException after the await; throwing
                // it here lets ExecuteAsync's 429 handling apply.
                if (manager.getException() != null)
                {
                    throw manager.getException();
                }

                // Cleanup runs only after the session update completed without a stored exception.
                await new CleanupLogic(this.Context).Execute();

                // The returned task is not awaited, so this action can return before the status
                // update finishes, and errors from it do not reach the caller.
                Task.Run(() => this.UpdateContentStatusAsync());
            }
        }

        private async Task UpdateContentStatusAsync()
        {
            await this.Context.Service.ContentStatusUpdateDaemon.Execute();
        }
    }
}
