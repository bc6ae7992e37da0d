/*
 * Shows a toast in the web view with the "message" argument and returns an empty success response.
 * The action name is also exposed as a public constant so it can be referred to without an
 * instance.
 */
using Com.Pelvitia.Bspf.Lib.Cms;
using System.Runtime.Serialization;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Main
{
    /// <summary>
    ///     トースト表示Actionの実装.
    /// </summary>
    public class ActionShowToastProcessor : AbsActionProcessor
    {
        /// <summary>
        ///     actionの名称.
        /// </summary>
        public const string ActionName = "showToast";

        /// <summary>
        ///     actionの名称.
        /// </summary>
        public override string Name
        {
            get { return ActionName; }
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
            var reqArgs = PluginUtil.ParseCommandOption<ShowToastArgument>(args);
            // If no argument object was parsed, the toast is still requested with a null message
            // rather than failing the action.
            Context.WebViewManager.ShowMessage(new Lib.Dto.ToastMessageDto { Message = reqArgs.Argument == null ? null : reqArgs.Argument.Message });

            // Success is returned as soon as the toast is requested; no result value is attached.
            return new BasicActionResponse<object>(reqArgs);
        }

        /// <summary>
        ///     Actionに渡される引数.
        /// </summary>
        [DataContract]
        protected class ShowToastArgument
        {
            /// <summary>
            ///     メッセージ.
            /// </summary>
            [DataMember(Name = "message")]
            public string Message { get; set; }
        }
    }
}
