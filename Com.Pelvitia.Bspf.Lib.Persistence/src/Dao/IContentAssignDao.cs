using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Dao
{
    /// <summary>
    /// Daoインターフェス
    /// <br />-コンテンツの割り当てを取得する
    /// </summary>
    public interface IContentAssignDao : IAbsBspfDao<ContentAssign>
    {
        /// <summary>
        /// コンテンツに割り当てられたレコードを取得する
        /// </summary>
        ContentAssign Select(Content c);
    }
}
