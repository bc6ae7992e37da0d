using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using SQLite;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Dao.Impl
{
    /// <summary>
    /// Dao implementation for ContentTagRelation table.
    /// </summary>
    public class ContentTagRelationDaoImpl : AbsBspfDaoImpl<ContentTagRelation>, IContentTagRelationDao
    {
        /// <summary>
        /// The connection is passed to the base class, which rejects null.
        /// </summary>
        public ContentTagRelationDaoImpl(SQLiteConnection conn) : base(conn) { }

        /// <summary>
        /// Create a query for the entities in this dao.
        /// </summary>
        /// <returns>Table query</returns>
        public override TableQuery<ContentTagRelation> Query()
        {
            // Every query on this dao starts from the full ContentTagRelation table.
            return Connection.Table<ContentTagRelation>();
        }
    }
}
