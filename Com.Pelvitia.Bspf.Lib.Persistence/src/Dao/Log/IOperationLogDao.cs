using Com.Pelvitia.Bspf.Lib.Persistence.Entity.Log;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Dao.Log
{
    /// <summary>
    /// Daoインターフェス
    /// <br />-操作ログを取得する
    /// </summary>
    public interface IOperationLogDao : IAbsBspfDao<OperationLog>
    {
    }
}
