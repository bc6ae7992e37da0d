/*
 * Keeps one setting row per user and server pair, inserting a new row or updating the stored one
 * matched on ServerId and UserId.
 */
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using SQLite;
using System;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Dao.Impl {
    /// <summary>
    /// Dao implementation for UserServerSetting table.
    /// </summary>
    public class UserServerSettingDaoImpl : AbsBspfDaoImpl<UserServerSetting>, IUserServerSettingDao {

        public UserServerSettingDaoImpl(SQLiteConnection conn) : base(conn) { }

        public override TableQuery<UserServerSetting> Query() {
            return Connection.Table<UserServerSetting>();
        }

        public override int InsertOrUpdate(UserServerSetting entity) {
            // Unlike the base InsertOrUpdate, a null entity throws ArgumentNullException rather
            // than returning 0.
            if (entity == null) {
                throw new ArgumentNullException();
            }
            var target = Query()
                .Where(x => x.ServerId == entity.ServerId && x.UserId == entity.UserId)
                .FirstOrDefault();
            if (target == null) {
                return Insert(entity);
            } else {
                // Copying the stored Id and CreatedAt makes Update overwrite the matched row
                // rather than add another.
                entity.Id = target.Id;
                entity.CreatedAt = target.CreatedAt;
                return Update(entity);
            }
        }
    }
}
