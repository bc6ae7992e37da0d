/*
 * Plugin contract: a command name plus an initialization step that receives a
 * NativeScriptInterface.
 */
namespace Com.Pelvitia.Bspf.Lib.Cordova
{
    /// <summary>
    /// BspfPluginから呼ばれるプラグインコードを受け取るインタフェースです。
    /// </summary>
    public interface IBspfCordovaPlugin
    {
        string CommandName { get; }
        void Initialize(NativeScriptInterface nsif);
    }
}
