/*
 * Reads and writes Server rows, treating the origin with trailing slashes removed as the key of a
 * server. LoadOrCreateServer returns the stored row for an origin or inserts a default one.
 * InsertOrUpdate merges an incoming entity into the stored row for its origin, keeping that row's
 * identity and filling the entity's empty settings from it.
 */
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using SQLite;
using System;
using System.Linq;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Dao.Impl {

    /// <summary>
    /// Dao implementation for Server table.<br />
    /// </summary>
    public class ServerDaoImpl : AbsBspfDaoImpl<Server>, IServerDao {

        public ServerDaoImpl(SQLiteConnection conn) : base(conn) { }

        /// <summary>
        /// Query with table server.
        /// </summary>
        /// <returns>Table query</returns>
        public override TableQuery<Server> Query() {
            return Connection.Table<Server>();
        }

        #region create_default
        /// <summary>
        /// Load or create the default server.
        /// </summary>
        /// <param name="origin">Server origin</param>
        /// <returns>Server</returns>
        public Server LoadOrCreateServer(String origin) {
            // A null origin yields null without touching the database.
            if (origin == null) {
                return null;
            }

            // TrimEnd removes every trailing slash, so 'x/' and 'x//' are both looked up as 'x'.
            origin = origin.TrimEnd('/');

            try {
                TableQuery<Server> query = Query().Where(x => x.Origin.Equals(origin));
                // Counting and fetching the first match are separate queries on the same filter;
                // with no match, a row named Default with ServerType 1 is inserted and that same
                // object is returned.
                if (query.Count() <= 0) {
                    Server server = new Server() {
                        Origin = origin,
                        Name = "Default",
                        ServerType = 1
                    };
                    this.Insert(server);
                    return server;
                } else {
                    return query.ElementAt(0);
                }
            } catch (Exception e) {
                // A failure while querying or inserting is logged and the method returns null.
                Logger.Error(e.StackTrace);                
            }
            return null;
        }
        #endregion create_default
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(ServerDaoImpl));

        public override int InsertOrUpdate(Server entity) {
            if (string.IsNullOrWhiteSpace(entity.Origin)) {
                throw new ArgumentException("Origin is required.");
            }

            entity.Origin = entity.Origin.TrimEnd('/');

            // Server has only one that have same origin. return that.
            var exstServer = Query().FirstOrDefault(s => s.Origin == entity.Origin);
            if (exstServer == null) {
                // ServerType becomes 1 only for new rows and only when it is zero or negative.
                if (entity.ServerType <= 0) {
                    entity.ServerType = 1;
                }
                return Insert(entity);

            } else {
                // Taking the stored Id and CreatedAt makes Update rewrite the existing row; the
                // four string settings below keep the stored value when the incoming one is null
                // or empty.
                entity.Id = exstServer.Id;
                entity.CreatedAt = exstServer.CreatedAt;
                entity.LoginRequiredFlag = entity.LoginRequiredFlag;
                if (string.IsNullOrEmpty(entity.ServerUuid)) {
                    entity.ServerUuid = exstServer.ServerUuid;
                }

                if (string.IsNullOrEmpty(entity.ArchiveKey)) {
                    entity.ArchiveKey = exstServer.ArchiveKey;
                }

                if (string.IsNullOrEmpty(entity.ArchiveKeySalt)) {
                    entity.ArchiveKeySalt = exstServer.ArchiveKeySalt;
                }

                if (string.IsNullOrEmpty(entity.SsoTarget)) {
                    entity.SsoTarget = exstServer.SsoTarget;
                }
                return Update(entity);
            }
        }
    }
}
