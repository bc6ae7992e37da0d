/*
 * Stores operation logs through the logging DAO and manages them for upload: pending logs are
 * selected by server, updated after sending, and pruned by Optimize. Optimize, which also runs on
 * application restart, deletes finished logs and then trims the table to the newest 3000 by Id.
 * Each call fetches its DAO from the context's persistence manager.
 */
using Com.Pelvitia.Bspf.Lib.Exceptions;
using Com.Pelvitia.Bspf.Lib.Persistence;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Dao.Log;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity.Log;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Com.Pelvitia.Bspf.Lib.Cms.Impl
{
    public class SqliteOperationLogManagerImpl : AbsSqliteCacheManagerImpl<OperationLog>, IOperationLogManager
    {
        /// <summary>
        /// Upper bound on the rows Optimize keeps; the count it checks covers the table with no
        /// server filter.
        /// </summary>
        public const int COUNT_MAX_RECORD_PER_SERVER = 3000;

        public SqliteOperationLogManagerImpl(IBspfContext c) : base(c)
        {
        }

        protected IOperationLogDao GetDao()
        {
            return this.Context.PersistenceManager.LoggingSqlHelper.GetOperationLogDao();
        }

        public void Register(OperationLog log)
        {
            this.GetDao().Insert(log);
        }

        public int RemoveAll(int userId)
        {
            IOperationLogDao dao = this.GetDao();
            // Persitence側がuserIdをつけて削除できないので、直接SQLOみる
            var str = String.Format("DELETE FROM {0} WHERE {1} = {2}", "operation_logs", "UserId", userId);
            return dao.ExecuteRawQuery(str).Count;
        }

        public bool Remove(OperationLog l)
        {
            return this.GetDao().Delete(l) > 0;
        }

        public void CleanupOnApplicationRestart()
        {
            this.Optimize();
        }

        public IEnumerable<OperationLog> SelectForUploaded(int serverId, int limit = 500)
        {
            // Returns only logs for the given server still in the NotStarted state, oldest Id
            // first, at most limit of them (500 by default).
            return this.GetDao().Query().Where((x) => x.ServerId == serverId && x.SynchState == ProcessState.NotStarted.Code)
                .OrderBy((x) => x.Id).Take(limit);
        }

        public int UpdateAll(IEnumerable<OperationLog> list)
        {
            IOperationLogDao dao = this.GetDao();
            return dao.UpdateAll(list);
        }

        /// <summary>
        /// 送信実行時に定期的に実行するメソッド。
        /// 送信済みの操作ログを削除するなどメンテナンス処理を行うことを想定。
        /// 3000レコード超えたら 古い履歴から消していく仕様
        /// </summary>
        public void Optimize()
        {
            IOperationLogDao dao = this.GetDao();
            // まずは送信済みを削除
            int affected = dao.ExecuteNonQuery(String.Format(@"DELETE FROM {0} WHERE {1} = ?", "operation_logs", "SynchState"), ProcessState.Finished.Code);
            Logger.InfoFormat("{0} operationLog complete records are deleted.", affected);
            // 3000レコードより大きいか
            var qr = dao.Query().OrderBy((x) => x.Id);
            var cnt = qr.Count();
            if (cnt <= COUNT_MAX_RECORD_PER_SERVER)
            {
                return;
            }
            // 末尾から3000個目のレコードを取得して
            var log3000th = qr.Skip(cnt - COUNT_MAX_RECORD_PER_SERVER).FirstOrDefault();
            if (log3000th == null)
            {
                return;
            }
            // 3000個目のレコードよりも小さなIDのレコードを削除
            int overflow = dao.ExecuteNonQuery(String.Format(@"DELETE FROM {0} WHERE {1} < {2}", "operation_logs", "Id", log3000th.Id));
            Logger.InfoFormat("{0} operationLog overflow records are deleted.", overflow);
        }
        /// <summary>
        /// Both filters are optional; with neither, every log in the table is counted.
        /// </summary>
        public int Count(int? serverId = default(int?), int? userId = default(int?))
        {
            var qr = this.GetDao().Query();
            if(serverId.HasValue)
            {
                qr = qr.Where((x) => x.ServerId == serverId.Value);
            }
            if(userId.HasValue)
            {
                qr = qr.Where((x) => x.UserId == userId.Value);
            }
            return qr.Count();
        }
    }
}
