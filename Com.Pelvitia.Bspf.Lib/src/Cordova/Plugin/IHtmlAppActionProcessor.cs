/*
 * Action processor variant initialized with an HtmlAppPlugin, kept separate from
 * IBspfActionProcessor, which takes a BspfPlugin instead.
 */
namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin
{
    /// <summary>
    /// Bspf固有の操作を実装するためのIActionProcessorクラスのインタフェースです。
    /// JavaScriptとIBspfPluginのアダプターとなるBspfPluginActionProcessorに実装されます。
    /// ユーザ裁量のコードが、IActionProcessorを直接実装するのを避けるため、本インタフェースを分離しました。
    /// </summary>
    public interface IHtmlAppActionProcessor : IActionProcessor
    {
        void Initialize(HtmlAppPlugin plugin);
    }
}
