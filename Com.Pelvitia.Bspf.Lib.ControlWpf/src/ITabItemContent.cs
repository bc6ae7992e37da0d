/*
 * Contract for a tab header that switches between a loading view and its main view.
 */
namespace Com.Pelvitia.Bspf.Lib.ControlWpf
{
    /// <summary>
    /// タブ見出しの内容（読み込み中表示と通常表示を切り替える）
    /// </summary>
    public interface ITabItemContent
    {
        void ShowLoading();

        void ShowMain();
    }
}
