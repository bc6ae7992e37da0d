/*
 * Action processor with an extra initialization step that takes a BspfPlugin.
 */
namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin
{
    /// <summary>
    /// Bspf固有の操作を実装するIActionProcessorクラスのインタフェースです。
    /// </summary>
    public interface IBspfActionProcessor : IActionProcessor
    {
        void Initialize(BspfPlugin plugin);
    }
}
