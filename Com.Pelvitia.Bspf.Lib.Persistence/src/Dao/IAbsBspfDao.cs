/*
 * Common SQLite data access contract for one entity type. It covers single and batch inserts,
 * updates and deletes, deletes and lookups by integer key, and an insert-or-update. Raw SQL runs
 * with a params argument list, either returning entities or as a non-query. A TableQuery allows
 * composed queries on the same table.
 */
using System.Collections.Generic;
using SQLite;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Dao
{
    /// <summary>
    /// Daoインターフェスの共通部分（<see cref="Impl.AbsBspfDaoImpl{T}"/> が既定の実装）
    /// </summary>
    /// <typeparam name="T">AbsBspfEntity を継承したエンティティ</typeparam>
    public interface IAbsBspfDao<T> where T : AbsBspfEntity
    {
        int Insert(T entity);
        int InsertAll(IEnumerable<T> entities);
        int Update(T entity);
        int UpdateAll(IEnumerable<T> entities);
        int InsertOrUpdate(T entity);
        int DeleteByKey(int pk);
        int Delete(T entity);
        int DeleteAll(IEnumerable<T> entities);
        List<T> ExecuteRawQuery(string query, params object[] ps);
        int ExecuteNonQuery(string query, params object[] ps);
        T GetByKey(int pk);
        TableQuery<T> Query();
    }
}
