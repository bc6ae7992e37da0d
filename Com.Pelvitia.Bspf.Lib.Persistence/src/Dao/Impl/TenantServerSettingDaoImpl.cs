/*
 * Keeps one setting row per tenant and server pair. InsertOrUpdate looks up the stored row by the
 * ids of the attached Tenant and Server objects, then either inserts the setting or updates that
 * row in place.
 */
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using SQLite;
using System;
using System.Linq;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Dao.Impl {
    /// <summary>
    /// TenantServerSettingテーブルに対するDao
    /// </summary>
    public class TenantServerSettingDaoImpl : AbsBspfDaoImpl<TenantServerSetting>, ITenantServerSettingDao {
        public TenantServerSettingDaoImpl(SQLiteConnection conn) : base(conn) { }
        public override TableQuery<TenantServerSetting> Query() {
            return Connection.Table<TenantServerSetting>();
        }

        public override int InsertOrUpdate(TenantServerSetting ts) {
            if (ts == null) {
                return 0;
            }
            Tenant tenant = ts.Tenant;
            Server server = ts.Server;
            // Both attached objects must exist and report a valid id, otherwise an
            // ArgumentException is thrown before any query, since their ids form the lookup key.
            if(tenant == null || !tenant.IsIdValid) {
                throw new ArgumentException("The tenant with own id is required.");
            }
            if(server == null || !server.IsIdValid) {
                throw new ArgumentException("The server with own id is required.");
            }
            TenantServerSetting exstOne = GetByTenantAndServer(ts.Tenant.Id, ts.Server.Id);
            if(exstOne == null) {
                return Insert(ts);
            } else {
                // The stored Id and CreatedAt are carried over so Update targets the existing row.
                ts.Id = exstOne.Id;
                ts.CreatedAt = exstOne.CreatedAt;
                return Update(ts);
            }
        }

        /// <summary>
        /// Returns the first row matching both ids, or null when there is none.
        /// </summary>
        public virtual TenantServerSetting GetByTenantAndServer(int tenantId, int serverId) {
            return Query()
                .Where(x => x.TenantId == tenantId && x.ServerId == serverId)
                .FirstOrDefault();
        }
    }
}
