using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using SQLite;
using Com.Pelvitia.Bspf.Lib.Persistence.Dao.Impl;


namespace Com.Pelvitia.Bspf.Lib.Persistence.Dao.Impl {
    /// <summary>
    ///  Dao implementation for Content table.<br />
    /// </summary>
    public class ContentDaoImpl : AbsBspfDaoImpl<Content>, IContentDao {

        /// <summary>
        /// The connection is passed to the base class, which rejects null.
        /// </summary>
        public ContentDaoImpl(SQLiteConnection conn) : base(conn) { }

        /// <summary>
        /// Query with table content.
        /// </summary>
        /// <returns>Table query</returns>
        public override TableQuery<Content> Query() {
            // Every query on this dao starts from the full Content table.
            return Connection.Table<Content>();
        }

    }
}
