/*
 * Pages the settings screen can open: login settings or application settings.
 */
namespace Com.Pelvitia.Bspf.Lib.ControlWpf.Setting
{
    /// <summary>
    /// 設定画面で開くページ
    /// </summary>
    public enum SettingHyperlinkType
    {
        LOGINSETTING = 0,
        APPLICATIONSETTING = 1,
    }
}
