using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Dao
{
    /// <summary>
    /// Daoインターフェス
    /// <br />-ダウンロード状態を取得する
    /// </summary>
    public interface IDownloadStateDao : IAbsBspfDao<DownloadState>
    {
    }
}
