/*
 * Handles the script's exit request by posting an exit message to the hosting browser control,
 * then reporting OK to the caller. It reports ERROR with an empty JSON object when no browser is
 * attached or when posting throws.
 */
namespace WPCordovaClassLib.Cordova.Commands
{
    using Com.Pelvitia.Cordova.Lib;
    using Com.Pelvitia.Cordova.Lib.Commands;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>Provide API for application.</summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "This class is provide interface basically.")]
    public class App : BaseCommand
    {
        /// <summary>The exit message.</summary>
        public const string MSG_EXIT = "exit";

        /// <summary>The app exit API.</summary>
        /// <param name="options">The options.</param>
        public void exit(string options)
        {
            try
            {
                var browser = this.CordovaWebBrowser;

                if (browser == null)
                {
                    this.DispatchCommandResult(new PluginResult(PluginResult.Status.ERROR, "{}"));
                    return;
                }

                // Posting comes before the OK result, so an exception from PostMessage makes the
                // caller get ERROR instead of OK.
                browser.PostMessage(MSG_EXIT, null);
                this.DispatchCommandResult(new PluginResult(PluginResult.Status.OK, "{}"));
            }
            catch
            {
                this.DispatchCommandResult(new PluginResult(PluginResult.Status.ERROR, "{}"));
            }
        }
    }
}
