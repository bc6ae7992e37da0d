/*
 * Handles the synchronous "exit" action: it parses the arguments, sends a context-deletion message
 * for the current context through the service, and answers with a result of 0.
 */
using Com.Pelvitia.Bspf.Lib.Dto;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.HtmlApp
{
    public class HtmlAppExitActionProcessor : AbsHtmlAppActionProcessor, IActionProcessor
    {
        public override string Name
        {
            get
            {
                return "exit";
            }
        }

        public override bool IsAsync
        {
            get { return false; }
        }

        public override IActionResponse Execute(string callbackId, string args)
        {
            BasicActionArgument<object> aa = PluginUtil.ParseCommandOption<object>(args);
            Context.Service.SendBspfMessage(new BspfMessageArgs(Context, BspfMessageArgs.MSG_CONTEXT_DELETION));

            HtmlAppActionResponse<int> response = new HtmlAppActionResponse<int>(aa)
            {
                Result = 0
            };

            return response;
        }
    }
}
