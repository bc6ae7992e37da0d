/*
 * Opens one SQLite connection, makes sure every mapped table exists and keeps a schema version in
 * a SystemInfo row, so each opening can tell a new file, a matching one and an older one apart.
 * The constructor runs OnCreate straight away on that connection, and every DAO getter wraps the
 * same connection. Subclasses may swap DAOs or fill OnUpgrade, which is reached only when the
 * stored version differs from the one passed in.
 */
using System;
using System.IO;
using System.Reflection;
using Com.Pelvitia.Bspf.Lib.Persistence.Dao;
using Com.Pelvitia.Bspf.Lib.Persistence.Dao.Impl;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using SQLite;
using log4net;

namespace Com.Pelvitia.Bspf.Lib.Persistence
{
        public class BspfSqliteOpenHelper : IDisposable
        {
            private static readonly ILog Logger = LogManager.GetLogger(typeof(BspfSqliteOpenHelper));

            /// <summary>
            /// Shared by the helper and every DAO built from it; it is opened in the constructor
            /// and closed by Dispose.
            /// </summary>
            protected readonly SQLiteConnection Connection;

            public readonly string PathOfDb;
            public readonly int Version;

            /// <summary>
            /// A null path puts bspf.db beside the entry assembly, and false tells sqlite-net not
            /// to store DateTime values as ticks. OnCreate is virtual and called from here, so an
            /// override runs before a deriving class's own constructor body.
            /// </summary>
            public BspfSqliteOpenHelper(string path = null, int version = 1)
            {
                if (path == null)
                {
                    path = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "bspf.db");
                }
                PathOfDb = path;

                Version = version;

                Connection = new SQLiteConnection(path, false);

                OnCreate(Connection);
            }

            public SQLiteConnection GetConnection()
            {
                return Connection;
            }

            /// <summary>
            /// Each getter makes a new DAO per call over the shared connection, so DAOs from
            /// different calls work on the same database session.
            /// </summary>
            public virtual IServerDao GetServerDao()
            {
                return new ServerDaoImpl(GetConnection());
            }

            /*
                get extra dao
            */
            public virtual IContentDao GetContentDao()
            {
                return new ContentDaoImpl(GetConnection());
            }
            public virtual IContentTagRelationDao GetContentTagRelationDao()
            {
                return new ContentTagRelationDaoImpl(GetConnection());
            }
            public virtual ITagDao GetTagDao()
            {
                return new TagDaoImpl(GetConnection());
            }
            public virtual ITenantDao GetTenantDao()
            {
                return new TenantDaoImpl(GetConnection());
            }
            public virtual ITenantServerSettingDao GetTenantServerSettingDao()
            {
                return new TenantServerSettingDaoImpl(GetConnection());
            }
            public virtual IUserDao GetUserDao()
            {
                return new UserDaoImpl(GetConnection());
            }
            public virtual IContentAssignDao GetContentAssignDao()
            {
                return new ContentAssignDaoImpl(GetConnection());
            }
            public virtual IDownloadStateDao GetDownloadStateDao()
            {
                return new DownloadStateDaoImpl(GetConnection());
            }
            public virtual IBatchDownloadDao GetBatchDownloadDao()
            {
                return new BatchDownloadDaoImpl(GetConnection());
            }
            public virtual IUserServerSettingDao GetUserServerSettingDao()
            {
                return new UserServerSettingDaoImpl(GetConnection());
            }

            protected virtual void OnCreate(SQLiteConnection conn)
            {
                Logger.Info("Vacuum.");
                // Runs on every opening, before any table is checked.
                conn.Execute("VACUUM;");

                Logger.Info("Initialize tables.");
                // SQLite switches foreign key enforcement on per connection, so without this the
                // foreign key clauses in the tables are not checked.
                conn.Execute("PRAGMA foreign_keys = ON;");
                conn.CreateTable<Server>();
                conn.CreateTable<Tenant>();
                conn.CreateTable<TenantServerSetting>();
                conn.CreateTable<User>();
                conn.CreateTable<Tag>();
                conn.CreateTable<Content>();
                conn.CreateTable<ContentTagRelation>();
                conn.CreateTable<ContentAssign>();
                // Created by hand first so the foreign key clause becomes part of the table; the
                // CreateTable call after it then finds the table and only adds mapped columns it
                // lacks.
                conn.Execute("CREATE TABLE IF NOT EXISTS " + DownloadState.TABLENAME + " (Id integer primary key autoincrement not null, BatchDownloadId integer, " + DownloadState.ForeignStatement + ")");
                conn.CreateTable<DownloadState>();
                conn.CreateTable<BatchDownload>();
                conn.CreateTable<UserServerSetting>();
                conn.CreateTable<SystemInfo>();

                // Only the row with key 1 is read. No row means a new file, an equal version
                // returns early and skips the final log line, and any other version goes to
                // OnUpgrade; for example a stored 1 with Version 2 calls OnUpgrade(conn, 1, 2) and
                // then saves 2.
                var sysInfo = conn.Find<SystemInfo>(1);
                if (sysInfo == null)
                {
                    sysInfo = new SystemInfo
                    {
                        Version = Version
                    };
                    sysInfo.PrepareForInserting();
                    conn.Insert(sysInfo);

                    Logger.Info("Initialize data.");

                    var seed = new User
                    {
                        Id = 0,
                        LoginName = "__nologin__",
                        Password = "",
                    };
                    var userDao = GetUserDao();
                    userDao.Insert(seed);
                    // Moves the seeded user, at whatever Id it holds after the DAO insert, to Id
                    // 0.
                    conn.Execute(string.Format("UPDATE {0} SET Id = {1} WHERE Id = {2}", "users", 0, seed.Id));
                }
                else if (sysInfo.Version == Version)
                {
                    Logger.Info("Nothing is to do the database version " + sysInfo.Version + ".");
                    return;
                }
                else
                {
                    Logger.Info("Upgrading database (old version is " + sysInfo.Version + ", new version is " + Version + ".");
                    OnUpgrade(conn, sysInfo.Version, Version);
                    sysInfo.Version = Version;
                    sysInfo.PrepareForUpdating();
                    conn.Update(sysInfo);
                }
                Logger.Info("Database initialization has been done.");
            }

            /// <summary>
            /// Empty here, so a version change only rewrites the stored number unless a subclass
            /// does the migration work.
            /// </summary>
            protected virtual void OnUpgrade(SQLiteConnection conn, int preVersion, int newVersion)
            {

            }

            public void Dispose()
            {
                // Errors while closing are caught and dropped, so Dispose does not throw from
                // here.
                try
                {
                    Connection.Close();
                    Connection.Dispose();
                }
                catch{}
            }
        }
    }
