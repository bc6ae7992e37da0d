using System;
using Com.Pelvitia.Bspf.Lib.Persistence.Dao.Impl;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity.Storage;
using SQLite;
using System.Linq;
using Com.Pelvitia.Bspf.Lib.Persistence.Util;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Dao.Storage.Impl
{
    // LocalStorage 操作 DAO クラス
    public class LocalStorageDaoImpl : AbsBspfDaoImpl<LocalStorage>, ILocalStorageDao
    {
        /// <summary>
        /// Receives an already open connection, which every query and the bulk delete in this DAO
        /// go through.
        /// </summary>
        public LocalStorageDaoImpl(SQLiteConnection conn)
            : base(conn)
        {
        }

        /// <summary>
        /// クエリビルダを作成
        /// </summary>
        /// <returns></returns>
        public override TableQuery<LocalStorage> Query()
        {
            return Connection.Table<LocalStorage>();
        }

        /// <summary>
        /// キーとユーザ ID に一致する LocalStorage エンティティを取得する
        /// </summary>
        /// <param name="key">キー</param>
        /// <param name="uid">ユーザ ID</param>
        /// <returns>LocalStrage エンティティ</returns>
        public LocalStorage GetByStorageKey(string key, int uid)
        {
            // Returns null when no row matches both the key and the user; if several rows match,
            // only the first one is returned.
            return Query().Where(x => x.Key == key && x.UserId == uid).FirstOrDefault();
        }

        /// <summary>
        /// UID で指定された使用者に紐づくローカル stroage データを全削除する
        /// </summary>
        /// <param name="uid">UID (NULL ではなく、負値でもないことをあらかじめ確認しておくこと)</param>
        /// <returns>作用を受けた行数</returns>
        public int DeleteAllByUserId(int uid)
        {
            // The uid is an int, so formatting it into the SQL text cannot add anything besides a
            // number. The return value is the number of deleted rows, and it is 0 when the user
            // has no stored data.
            return Connection.Execute(
                    String.Format("DELETE FROM {0} WHERE {1} = {2}", "local_storages", "UserId", uid)
                );
        }
    }
}
