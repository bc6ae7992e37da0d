using SQLite;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Dao.Impl {
    /// <summary>
    /// Dao implementation for DownloadState table.<br />
    /// </summary>
    public class DownloadStateDaoImpl : AbsBspfDaoImpl<DownloadState>, IDownloadStateDao {

        /// <summary>
        /// The connection is passed to the base class, which rejects null.
        /// </summary>
        public DownloadStateDaoImpl(SQLiteConnection conn) : base(conn) { }

        /// <summary>
        /// Query with table download_state.
        /// </summary>
        /// <returns>Table query</returns>
        public override TableQuery<DownloadState> Query() {
            // Every query on this dao starts from the full DownloadState table.
            return Connection.Table<DownloadState>();
        }
    }
}
