using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Dao
{
    /// <summary>
    /// Daoインターフェス
    /// <br />-サーバー情報を取得する
    /// </summary>
    public interface IServerDao : IAbsBspfDao<Server>
    {
        /// <summary>
        /// Originに一致するサーバーを取得し、なければ作成する
        /// </summary>
        Server LoadOrCreateServer(string origin);
    }
}
