/*
 * Handles the "cancelLoading" action synchronously: it parses the request, asks the context's
 * action processor manager to cancel every running action, and answers with an empty result in a
 * response built from the parsed request.
 */
using System.Runtime.Serialization;
using Com.Pelvitia.Bspf.Lib.Logic;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Util;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Main
{
    /// <summary>
    ///     Actionクラスの実装. 実行中のActionをキャンセルする動作を実現する.
    /// </summary>
    public class ActionCancelLoadingProcessor : AbsActionProcessor
    {
        /// <summary>
        ///     actionの名称.
        /// </summary>
        public override string Name
        {
            get { return "cancelLoading"; }
        }

        /// <summary>
        ///     非同期の処理かどうか.
        /// </summary>
        public override bool IsAsync
        {
            get { return false; }
        }

        /// <summary>
        ///     アクションを実行する.
        /// </summary>
        /// <param name="callbackId">callbackId.</param>
        /// <param name="args">アクションの引数.</param>
        /// <returns>アクションの実行結果.</returns>
        public override IActionResponse Execute(string callbackId, string args)
        {
            // The argument type has no members, but the parsed request is still needed because the
            // response below is constructed from it.
            var reqArgs = PluginUtil.ParseCommandOption<CancelLoadingArgument>(args);

            var actionProcessorMan = Context.ActionProcessorManager;
            // When no manager is set, nothing is cancelled and the action still reports success
            // with an empty result.
            if (actionProcessorMan != null)
            {
                actionProcessorMan.CancelAll();
            }

            // The result type declares no data members, so the success payload carries no fields.
            var res = new CancelLoadingResult();
            return new BasicActionResponse<CancelLoadingResult>(reqArgs) {
                Result = res,
            };
        }

        /// <summary>
        ///     Actionに渡される引数.
        /// </summary>
        [DataContract]
        internal class CancelLoadingArgument
        {
        }

        /// <summary>
        /// result.
        /// </summary>
        [DataContract]
        internal class CancelLoadingResult
        {
        }
    }
}
