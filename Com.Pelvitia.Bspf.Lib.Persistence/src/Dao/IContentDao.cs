using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Dao
{
    /// <summary>
    /// Daoインターフェス
    /// <br />-コンテンツ情報を取得する
    /// </summary>
    public interface IContentDao : IAbsBspfDao<Content>
    {
    }
}
