/*
 * Declares the operation-log store: adding entries, removing them by user or singly, selecting per
 * server for upload, bulk updating, compacting and counting.
 */
using System.Collections.Generic;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity.Log;

namespace Com.Pelvitia.Bspf.Lib.Cms
{
    /// <summary>
    /// 操作ログの管理を行うためのインターフェースです
    /// </summary>
    public interface IOperationLogManager
    {
        void Register(OperationLog log);

        int RemoveAll(int userId);
        bool Remove(OperationLog l);

        void CleanupOnApplicationRestart();

        /// <summary>
        /// When limit is omitted it is 500.
        /// </summary>
        IEnumerable<OperationLog> SelectForUploaded(int serverId, int limit = 500);

        int UpdateAll(IEnumerable<OperationLog> list);

        void Optimize();

        int Count(int? serverId = null, int ?userId = null);
    }
}
