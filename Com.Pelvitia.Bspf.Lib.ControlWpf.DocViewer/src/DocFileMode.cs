/*
 * Enumerates two viewer modes; MODE_OFFICE is 0 and MODE_PDF is 1.
 */
namespace Com.Pelvitia.Bspf.Lib.ControlWpf
{
    /// <summary>
    /// ビュアーの状態
    /// </summary>
    internal enum DocFileMode
    {
        MODE_OFFICE = 0, MODE_PDF
    }
}
