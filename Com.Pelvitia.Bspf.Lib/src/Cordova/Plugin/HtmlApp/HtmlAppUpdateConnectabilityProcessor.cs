/*
 * Handles the asynchronous "updateConnectability" action. It awaits the service's connectability
 * update and reports the resulting online flag, with IsOffline always its negation. Any exception
 * from the update is turned into an error response instead of propagating.
 */
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity.Log;
using Com.Pelvitia.Bspf.Lib.Util;
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.HtmlApp
{
    /// <summary>
    /// 接続可否を投げるプロセッサ．
    /// </summary>
    public class HtmlAppUpdateConnectabilityProcessor : AbsHtmlAppActionProcessor
    {
        /// <summary>
        /// 接続可否結果．
        /// </summary>
        [DataContract]
        internal class UpdateConnectabilityResult
        {
            /// <summary>
            /// オンライン状態かどうか．
            /// </summary>
            [DataMember(Name = "isOnline")]
            public bool IsOnline { get; set; }

            /// <summary>
            /// オフライン状態かどうか．
            /// </summary>
            [DataMember(Name = "isOffline")]
            public bool IsOffline
            {
                // Computed from IsOnline, so the two flags can never disagree in the serialized
                // result.
                get { return !IsOnline; }
                private set { }
            }
        }

        public override string Name
        {
            get { return "updateConnectability"; }
        }

        public override bool IsAsync
        {
            // Asynchronous, so ExecuteAsync is overridden and the base Execute returns null.
            get { return true; }
        }
        
        public override async Task<IActionResponse> ExecuteAsync(string callbackId, string args)
        {
            // ActionArgument の解析
            var actionArgument = PluginUtil.ParseCommandOption<bool>(args);
            //同期してから接続できるかチェック
            try
            {
                // The boolean returned by the service becomes IsOnline below.
                var onLine = await Context.Service.UpdateConnectability(true);
                var result = new HtmlAppActionResponse<UpdateConnectabilityResult>(actionArgument)
                {
                    Result = new UpdateConnectabilityResult()
                    {
                        IsOnline = onLine,
                    }
                };
                return result;
            }
            catch (Exception ex)
            {
                // The response is built from the exception, so the caller is answered even when
                // the update fails.
                return new HtmlAppActionResponse<object>(actionArgument, ex);
            }
        }
    }
}
