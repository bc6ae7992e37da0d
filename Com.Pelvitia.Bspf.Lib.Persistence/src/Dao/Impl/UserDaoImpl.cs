using System.Linq;

using SQLite;

using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Dao.Impl {
    /// <summary>
    /// Dao implementation for User table.<br />
    /// </summary>
    public class UserDaoImpl : AbsBspfDaoImpl<User>, IUserDao {

        public UserDaoImpl(SQLiteConnection conn) : base(conn) { }

        #region ws_for_iserver
        /// <summary>
        /// Query with table user.
        /// </summary>
		/// <returns>Table query</returns>
        public override TableQuery<User> Query() {
            return Connection.Table<User>();
        }
        #endregion ws_for_iserver        

        #region modify_insert_or_update
        /// <summary>
        /// Insert or update the user, matched by login name.
        /// </summary>
        /// <param name="entity">User</param>
        /// <returns>Number of entities created/updated on the database</returns>
        public override int InsertOrUpdate(User entity) {
            if (entity == null) {
                return 0;
            }
            // Users are matched by login name, not by Id.
            User exstObj = Query().Where(x => x.LoginName == entity.LoginName).FirstOrDefault();
            if (exstObj == null) {
                // No matching login name: the base rule applies, so an entity with a positive Id
                // is updated rather than inserted.
                return base.InsertOrUpdate(entity);
            } else {
                // The stored Id replaces whatever Id the caller gave, so the matched row is the
                // one updated.
                entity.Id = exstObj.Id;
                entity.CreatedAt = exstObj.CreatedAt;
                
                // if not set LastLoginOfflineAt, set it by old value.
                if (entity.LastLoginOfflineAt == null) {
                    entity.LastLoginOfflineAt = exstObj.LastLoginOfflineAt;
                }
                // if not set LastLoginOnlineAt, set it by old value.
                if (entity.LastLoginOnlineAt == null) {
                    entity.LastLoginOnlineAt = exstObj.LastLoginOnlineAt;
                }
                // if not set TenantId, set it by old value.
                if (entity.TenantId == null) {
                    entity.TenantId = exstObj.TenantId;
                }
                // if not set Password, set it by old value.
                if (string.IsNullOrEmpty(entity.Password)) {
                    entity.Password = exstObj.Password;
                }

                return Update(entity);
            }
        }
        #endregion modify_insert_or_update
    }
}
