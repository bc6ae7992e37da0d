using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System.Linq;

using SQLite;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Dao.Impl {
    /// <summary>
    ///  Dao implementation for ContentAssign table.
    /// </summary>
    public class ContentAssignDaoImpl : AbsBspfDaoImpl<ContentAssign>, IContentAssignDao {

        /// <summary>
        /// The connection is passed to the base class, which rejects null.
        /// </summary>
        public ContentAssignDaoImpl(SQLiteConnection conn) : base(conn) { }

        /// <summary>
        /// Query with table content assign.
        /// </summary>
        /// <returns>Table query</returns>
        public override TableQuery<ContentAssign> Query() {
            // Every query on this dao starts from the full ContentAssign table.
            return Connection.Table<ContentAssign>();
        }

        /// <summary>
        /// Check content assign exist with c.UserId and c.ContentUUID
        /// </summary>
        /// <param name="c">Content</param>
        /// <returns>ContentAssign</returns>
        public virtual ContentAssign Select(Content c) {
            // Without both a user and a content UUID there is nothing to match, so null is
            // returned rather than matching every row.
            if (!c.UserId.HasValue || string.IsNullOrEmpty(c.ContentUuid)) {
                return null;
            }
            return Query()
                .Where(x => x.UserId == c.UserId.Value &&
                            x.ContentUuid == c.ContentUuid)
                .FirstOrDefault();
        }

    }
}
