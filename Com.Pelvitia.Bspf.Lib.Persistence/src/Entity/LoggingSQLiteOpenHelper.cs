/*
 * Sets up a SQLite log database: it compacts the file, creates the log and system-info tables, and
 * keeps the schema version in SystemInfo row 1 matched to Version, calling OnUpgrade on mismatch.
 * Each DAO getter wraps GetConnection in a new DAO.
 */
using Com.Pelvitia.Bspf.Lib.Persistence.Dao.Log;
using Com.Pelvitia.Bspf.Lib.Persistence.Dao.Log.Impl;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity.Log;
using SQLite;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Entity
{
    public class LoggingSqliteOpenHelper : SimpleSqliteOpenHelper
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="path">ソース</param>
        /// <param name="version">バージョン</param>
        public LoggingSqliteOpenHelper(string path, int version = 1) : base(path, version)
        {
        }

        /// <summary>
        /// DB利用情報取得処理
        /// </summary>
        public virtual IHtmlAppLogDao GetHtmlAppLogDao()
        {
            // A new DAO is built on every call, so callers get no shared instance.
            return new HtmlAppLogDaoImpl(GetConnection());
        }

        /// <summary>
        /// PC接客操作履歴取得処理
        /// </summary>
        public virtual IOperationLogDao GetOperationLogDao()
        {
            return new OperationLogDaoImpl(GetConnection());
        }

        /// <summary>
        /// DB開始時処理
        /// </summary>
        /// <param name="conn">コネクタ</param>
        protected override void OnCreate(SQLiteConnection conn)
        {
            conn.Execute("VACUUM;");
            conn.CreateTable<HtmlAppLog>();
            conn.CreateTable<OperationLog>();
            conn.CreateTable<SystemInfo>();

            // システム管理バージョン最新化
            var entity = conn.Find<SystemInfo>(1);
            // Without row 1, the database is fresh, so the current Version is stored and no
            // upgrade runs.
            if (entity == null)
            {
                entity = new SystemInfo
                {
                    Version = Version,
                };
                entity.PrepareForInserting();
                conn.Insert(entity);
                return;
            }
            if (entity.Version == Version)
            {
                return;
            }
            // OnUpgrade runs before the stored version is overwritten, so it receives the old
            // value, e.g. (1, 2) for a version-1 file opened with Version 2.
            OnUpgrade(conn, entity.Version, Version);
            entity.Version = Version;
            entity.PrepareForUpdating();
            conn.Update(entity);
        }
    }
}
