using Com.Pelvitia.Bspf.Lib.Persistence.Entity.Storage;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Dao.Storage
{
    /// <summary>
    /// ローカルストレージDaoインターフェス
    /// </summary>
    public interface ILocalStorageDao : IAbsBspfDao<LocalStorage>
    {
        /// <summary>
        /// キーからレコードを取得する
        /// </summary>
        /// <param name="key">ストレージキー</param>
        /// <param name="uid">ユーザーID</param>
        /// <returns>取得したLocalStorage</returns>
        LocalStorage GetByStorageKey(string key, int uid);

        /// <summary>
        /// ユーザーIDから指定されたUIDのデータを全て削除する
        /// </summary>
        /// <param name="uid">ユーザーID</param>
        /// <returns>削除した件数</returns>
        int DeleteAllByUserId(int uid);
    }
}
