/*
 * Answers the HTML app's "deviceId" action synchronously. The argument string is parsed only so
 * the response can be tied to the request, and the reply carries the HTML-app parameter-error
 * status with no result value.
 */
using Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Main;
using Com.Pelvitia.Bspf.Lib.Dto;
using log4net;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.HtmlApp
{
    /// <summary>
    /// デバイスIDを通知するプロセッサ．
    /// </summary>
    public class HtmlAppDeviceIdActionProcessor : AbsHtmlAppActionProcessor
    {
        /// <summary>
        /// 未インストール時のコード
        /// </summary>
        public const int CODE_ApplicationNotInstalled = -1;

        /// <summary>
        /// 未初期化時のコード
        /// </summary>
        public const int CODE_NotInitialized = -2;

        public override string Name
        {
            get { return "deviceId"; }
        }

        public override bool IsAsync
        {
            get { return false; }
        }

        /// <summary>
        /// The reply depends on args only through the parsed argument handed to the response
        /// constructor; the status code is fixed and no message is set.
        /// </summary>
        public override IActionResponse Execute(string callbackId, string args)
        {
            // ActionArgument の解析
            var actionArgument = PluginUtil.ParseCommandOption<object>(args);
            var response = new HtmlAppActionResponse<string>(actionArgument)
            {
                Status = new ActionResponseStatus
                {
                    Code = ActionResponseStatusCode.STATUS_CODE_HTMLAPP_PARAM_ERROR
                }
            };
            return response;
        }
    }
}
