/*
 * Exposes the "HtmlApp" command to the web layer. The constructor registers one action processor
 * per HtmlApp action. Each processor is initialized with this plugin and then stored in
 * NameProcessorMap under its own Name. nfc answers every call with a parameter-error response.
 */
using Com.Pelvitia.Cordova.Lib.Util;
using Com.Pelvitia.Bspf.Lib.Cordova.Plugin.HtmlApp;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin
{
    /// <summary>
    /// Some methods in this class are invoked by reflection from 'cordova.js'.<br/>
    /// See also BspfCommandInvoker#InvokeCommand .
    /// </summary>
    public class HtmlAppPlugin : AbsBspfPlugin {
        /// <summary>
        /// Registration order only matters for duplicate Names: a later processor with the same
        /// Name replaces the earlier one in the map.
        /// </summary>
        public HtmlAppPlugin(){
            RegisterProcessor(new HtmlAppDeviceIdActionProcessor());
            RegisterProcessor(new HtmlAppExitActionProcessor());
            RegisterProcessor(new HtmlAppLogActionProcessor());
            RegisterProcessor(new HtmlAppLogStatusActionProcessor());
            RegisterProcessor(new HtmlAppStatusActionProcessor());
            RegisterProcessor(new HtmlAppUpdateConnectabilityProcessor());
            RegisterProcessor(new HtmlAppUserActionProcessor());
            RegisterProcessor(new HtmlAppSSOTokenActionProcessor());
            RegisterProcessor(new HtmlAppRequestLoginActionProcessor());
            RegisterProcessor(new HtmlAppListContentsActionProcessor());
            RegisterProcessor(new HtmlAppDownloadContentActionProcessor());
            RegisterProcessor(new HtmlAppOpenContentActionProcessor());
            RegisterProcessor(new HtmlAppDeleteContentActionProcessor());
            RegisterProcessor(new HtmlAppMonitorDownloadStateActionProcessor());
        }

        public override string CommandName {
            get { return "HtmlApp"; }
        }

        //===================
        // Protocol & Action
        //===================
        public void RegisterProcessor(IHtmlAppActionProcessor processor) {
            // Initialize runs before the map insert, so a processor is bound to this plugin before
            // it can be looked up by name.
            processor.Initialize(this);
            // Indexer assignment, so registering a second processor with an existing Name
            // overwrites the first rather than throwing.
            NameProcessorMap[processor.Name] = (IActionProcessor)processor;
        }

        /// <summary>
        /// Parses the option only to recover the argument and callback id. It then always
        /// dispatches an ERROR result whose status code is STATUS_CODE_HTMLAPP_PARAM_ERROR,
        /// whatever the input was.
        /// </summary>
        public void nfc(string opt) {
            BasicActionArgument<object> bAa = this.ParseCommandOption<object>(opt);

            HtmlAppActionResponse<string> ret = new HtmlAppActionResponse<string>(bAa){
                Status = new ActionResponseStatus {
                    Code = ActionResponseStatusCode.STATUS_CODE_HTMLAPP_PARAM_ERROR
                }
            };

            DispatchCommandResult(new Pelvitia.Cordova.Lib.PluginResult(Pelvitia.Cordova.Lib.PluginResult.Status.ERROR, ret), bAa.CallbackId);
        }
    }
}
