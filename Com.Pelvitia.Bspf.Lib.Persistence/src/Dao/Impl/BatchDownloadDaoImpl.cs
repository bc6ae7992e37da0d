using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System.Data.Common;

using SQLite;
using System.Linq.Expressions;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Dao.Impl {
    /// <summary>
    /// Dao implementation for BatchDownload table.<br />
    /// </summary>
    public class BatchDownloadDaoImpl : AbsBspfDaoImpl<BatchDownload>, IBatchDownloadDao {

        /// <summary>
        /// The connection is passed to the base class, which rejects null.
        /// </summary>
        public BatchDownloadDaoImpl(SQLiteConnection conn) : base(conn) { }

        /// <summary>
        /// Query with table batch download.
        /// </summary>
        /// <returns>Table query</returns>
        public override TableQuery<BatchDownload> Query() {
            // Every query on this dao starts from the full BatchDownload table.
            return Connection.Table<BatchDownload>();
        }

    }
}
