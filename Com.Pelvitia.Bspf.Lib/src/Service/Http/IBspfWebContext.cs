namespace Com.Pelvitia.Bspf.Lib.Service.Http
{
    /// <summary>
    /// リクエスト処理中のWebコンテキスト（ハンドラ間で受け渡すのみ）
    /// </summary>
    public interface IBspfWebContext
    {
    }
}
