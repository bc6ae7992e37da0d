/*
 * Two plain data holders each pair a display name with a value, an integer in the first and a
 * string in the second, and carry no behavior.
 */
#pragma warning disable 1591

namespace Com.Pelvitia.Bspf.Lib.ControlWpf.Setting
{
    /// <summary>
    /// 画面表示要素Value
    /// </summary>
    public class ApplicationSettingItems
    {
        public int Value { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// 画面表示要素Value
    /// </summary>
    public class ApplicationSettingStringItems
    {
        public string Value { get; set; }
        public string Name { get; set; }
    }
}
