using Com.Pelvitia.Bspf.Lib.Persistence.Entity.Log;
using SQLite;
using Com.Pelvitia.Bspf.Lib.Persistence.Dao.Impl;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Dao.Log.Impl {
    /// <summary>
    /// Dao implementation for OperationLog table.<br />
    /// </summary>
    public class OperationLogDaoImpl : AbsBspfDaoImpl<OperationLog>, IOperationLogDao {

        /// <summary>
        /// The connection is passed to the base class, which rejects null.
        /// </summary>
        public OperationLogDaoImpl(SQLiteConnection conn) : base(conn) { }

        /// <summary>
        /// Query with table log.
        /// </summary>
        /// <returns>Table query</returns>
        public override TableQuery<OperationLog> Query() {
            // Every query on this dao starts from the full OperationLog table.
            return Connection.Table<OperationLog>();
        }
    }
}
