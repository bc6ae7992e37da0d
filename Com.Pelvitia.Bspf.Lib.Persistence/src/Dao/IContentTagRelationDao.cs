using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Dao
{
    /// <summary>
    /// Daoインターフェス
    /// <br />-コンテンツとタグの関連を取得する
    /// </summary>
    public interface IContentTagRelationDao : IAbsBspfDao<ContentTagRelation>
    {
    }
}
