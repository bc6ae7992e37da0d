using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System.Collections.Generic;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Dao
{
    /// <summary>
    /// Daoインターフェス
    /// <br />-タグ関連のテーブルからデータ取得する
    /// </summary>
    public interface ITagDao : IAbsBspfDao<Tag>
    {
        /// <summary>
        /// タグ名指定で、引数の全てのレコードを取得する
        /// </summary>
        /// <param name="userId">ユーザーID(Null: 共有のみのタグを取得, not Null: UIDとUIDが0(共有)のレコード取得）</param>
        /// <param name="names">タグ名(完全一致)</param>
        /// <returns>抽出したレコードのEnumerable表現</returns>
        IEnumerable<Tag> GetByNamesAll(int? userId = null, params string[] names);

        /// <summary>
        /// Sqlite3用。レコードをまとめてInsertする
        /// </summary>
        /// <param name="tags">TagのList</param>
        /// <returns>挿入したレコード数</returns>
        int InsertAllWithOptimizing(IList<Tag> tags);
    }
}
