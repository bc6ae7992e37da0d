/*
 * Records when a tab was last selected, starting at the local time of creation.
 */
using System;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf
{
    /// <summary>
    /// タブに付ける情報（最後に選択された日時）
    /// </summary>
    public class TabMetaDto
    {
        public DateTime LastAccessedAt { get; set; } = DateTime.Now;
    }
}
