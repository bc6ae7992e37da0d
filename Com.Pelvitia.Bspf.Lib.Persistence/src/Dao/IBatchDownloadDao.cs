using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Dao
{
    /// <summary>
    /// Daoインターフェス
    /// <br />-一括ダウンロード情報を取得する
    /// </summary>
    public interface IBatchDownloadDao : IAbsBspfDao<BatchDownload>
    {
    }
}
