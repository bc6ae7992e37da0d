/*
 * Tenant data access contract that adds a UUID lookup to the shared DAO operations.
 */
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Dao
{
    /// <summary>
    /// Daoインターフェス
    /// <br />-テナント情報を取得する
    /// </summary>
    public interface ITenantDao : IAbsBspfDao<Tenant>
    {
        /// <summary>
        /// Returns a single tenant matched by its UUID string.
        /// </summary>
        Tenant GetByUuid(string uuid);
    }
}
