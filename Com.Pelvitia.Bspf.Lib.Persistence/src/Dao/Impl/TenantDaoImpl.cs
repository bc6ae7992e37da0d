/*
 * Finds tenants by uuid and inserts or updates them, matching an entity without a valid id to the
 * stored row with the same uuid.
 */
using System.Linq;

using SQLite;

using Com.Pelvitia.Bspf.Lib.Persistence.Entity;


namespace Com.Pelvitia.Bspf.Lib.Persistence.Dao.Impl {
    /// <summary>
    /// Dao implementation for Tenant table.<br />
    /// </summary>
    public class TenantDaoImpl : AbsBspfDaoImpl<Tenant>, ITenantDao {

        public TenantDaoImpl(SQLiteConnection conn) : base(conn) { }

        /// <summary>
        /// Query with table tenant.
        /// </summary>
        /// <returns>Table query</returns>
        public override TableQuery<Tenant> Query() {
            return Connection.Table<Tenant>() ;
        }

        /// <summary>
        /// Get tenant by <see paramref="uuid" />.
        /// </summary>
        /// <returns>Tenant</returns>
        public Tenant GetByUuid(string uuid) {
            // A null or empty uuid returns null without querying.
            if (string.IsNullOrEmpty(uuid)) return null;
            return Query().Where(x => x.TenantUuid == uuid).FirstOrDefault();
        }

        public override int InsertOrUpdate(Tenant entity) {
            if (entity == null) return 0;

            // An entity whose id is already valid is updated directly, with no uuid lookup.
            if (entity.IsIdValid) {
                return Update(entity);
            }

            Tenant exstObj = GetByUuid(entity.TenantUuid);
            if (exstObj == null) {
                return Insert(entity);
            } else {
                // Taking over the stored Id and CreatedAt makes Update rewrite that row and keep
                // its creation time.
                entity.Id = exstObj.Id;
                entity.CreatedAt = exstObj.CreatedAt;
                return Update(entity);
            }
        }
    }
}
