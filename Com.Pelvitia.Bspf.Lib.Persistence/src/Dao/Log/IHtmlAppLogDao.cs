using Com.Pelvitia.Bspf.Lib.Persistence.Entity.Log;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Dao.Log
{
    /// <summary>
    /// Daoインターフェス
    /// <br />-HTMLアプリのログを取得する
    /// </summary>
    public interface IHtmlAppLogDao : IAbsBspfDao<HtmlAppLog>
    {
    }
}
