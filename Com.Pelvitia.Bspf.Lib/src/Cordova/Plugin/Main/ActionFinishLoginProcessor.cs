/*
 * Completes the login flow: it looks up the cached top page for the current server and login,
 * marks every login step as finished, clears the web view history, navigates to the top page,
 * broadcasts a login-finished message and starts sending logs in the background. When no top page
 * is cached it returns a not-found status and leaves all of that state unchanged.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Com.Pelvitia.Bspf.Lib.Cms;
using log4net;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Main
{
    /// <summary>
    ///     Actionクラスの実装. ログイン完了時の動作を実現する.
    /// </summary>
    public class ActionFinishLoginProcessor : AbsActionProcessor
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ActionFinishLoginProcessor));

        /// <summary>
        ///     actionの名称.
        /// </summary>
        public override string Name
        {
            get { return "finishLogin"; }
        }

        /// <summary>
        /// 非同期の処理の場合は、追加の情報で上書きする.
        /// </summary>
        public override async Task<IActionResponse> ExecuteAsync(string callbackId, string args)
        {
            var reqArgs = PluginUtil.ParseCommandOption<FinishLoginArgument>(args);

            Logger.Info("Finish login.");
            // The top page has to be in the content cache already; this action does not download
            // it.
            var content = Context.PersistenceManager.ContentCacheManager.GetTopPage(Context.Server, Context.LoginInfo);

            // This check comes before any state change, so a failed call leaves the login flags
            // and history as they were.
            if (content == null)
            {
                return new BasicActionResponse<object>(reqArgs){
                    Status = new ActionResponseStatus {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_NOT_FOUND,
                        Message = "Top page cache is not found."
                    }
                };
            }

            //FinishLoginになったので以降EditingLoginはfalseに
            Context.LoginInfo.IsAllLoginProcessFinished = true;

            //Backスタックをクリアする
            Context.WebViewManager.ClearHistory();

            //トップページへ
            await Context.WebViewManager.MoveTo(new Lib.Dto.WebPageDto(Context)
            {
                Content = content
            }, true);

            //ログイン完了メッセージを送信する
            Context.Service.SendBspfMessage(new Lib.Dto.BspfMessageArgs(Context, Lib.Dto.BspfMessageArgs.MSG_LOGIN_FINISHED, null));

            //可能ならログ送信も開始する
            ExecuteLogSending();

            // Success is returned right after log sending has been started, without waiting for it
            // to finish.
            return new BasicActionResponse<object>(reqArgs);
        }

        /// <summary>
        /// Declared async void, so the caller cannot await it or see its failures; the try/catch is
        /// the only place exceptions from either daemon are handled, and it only logs them.
        /// </summary>
        private async void ExecuteLogSending()
        {
            try
            {
                // ReSharper disable once UnusedVariable
                Logger.Info("Sending operation log start.");
                // The daemons run one after the other: HTML app logs are sent only after the
                // operation log daemon has completed.
                bool isOperationLogSent = await Context.Service.OperationLogSendingDaemon.Execute();
                Logger.Info("Sending htmlapp log start");
                bool isHtmlappLogSent = await Context.Service.HtmlAppLogSendingDaemon.Execute();
                Logger.Info("Sending all logs done.");
            }
            catch (Exception exception)
            {
                // A failure in the operation log daemon also skips the HTML app log daemon, since
                // both share this one handler.
                Logger.Error("Unexpected error has occurred at ExecuteLogSending.", exception);
            }
        }

        /// <summary>
        ///     Actionに渡される引数.
        /// </summary>
        [DataContract]
        protected class FinishLoginArgument
        {
        }

    }
}
