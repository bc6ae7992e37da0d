using Com.Pelvitia.Bspf.Lib.Persistence.Entity.Log;
using SQLite;
using Com.Pelvitia.Bspf.Lib.Persistence.Dao.Impl;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Dao.Log.Impl {
    /// <summary>
    /// Dao implementation for HtmlAppLog table.<br />
    /// </summary>
    public class HtmlAppLogDaoImpl : AbsBspfDaoImpl<HtmlAppLog>, IHtmlAppLogDao {

        /// <summary>
        /// The connection is passed to the base class, which rejects null.
        /// </summary>
        public HtmlAppLogDaoImpl(SQLiteConnection conn) : base(conn) { }

        /// <summary>
        /// Query with table html_app_log.
        /// </summary>
        /// <returns>Table query</returns>
        public override TableQuery<HtmlAppLog> Query() {
            // Every query on this dao starts from the full HtmlAppLog table.
            return Connection.Table<HtmlAppLog>();
        }
    }
}
