/*
 * Keeps per-user download progress records in SQLite, reading and writing them through the
 * download-state DAO and raw SQL on the shared connection. Entries move from not started to
 * finished: the restart cleanup and the batch cancel both close open entries by setting them to
 * Finished and recording a result reason. SelectNextEntry joins each entry to its batch so that
 * the batch's download type can filter which pending entry is handed out next. Each method fetches
 * the DAO again through the context.
 */
using Com.Pelvitia.Bspf.Lib.Persistence;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Dao;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Com.Pelvitia.Bspf.Lib.Cms.Impl
{
    public class SqliteDownloadStateManagerImpl: AbsSqliteCacheManagerImpl<DownloadState>, IDownloadStateManager
    {

        public SqliteDownloadStateManagerImpl(IBspfContext c)
            : base(c)
        {
        }

        /// <summary>
        /// Each call resolves the DAO through the context's SQL helper, so no DAO is cached in this
        /// class.
        /// </summary>
        protected IDownloadStateDao GetDao()
        {
            return this.Context.PersistenceManager.SqlHelper.GetDownloadStateDao();
        }
        /// <summary>
        /// Deletes directly on the connection and returns the affected row count, or zero when the
        /// user has no entries.
        /// </summary>
        public int RemoveAll(int userId)
        {
            string sql = string.Format("DELETE FROM {0} WHERE {1} = ?",
                "download_states", "UserId");
            return this.Context.PersistenceManager.SqlHelper.GetConnection().Execute(sql, userId);
        }

        /// <summary>
        /// Deletes by the entity's Id and reports true only when at least one row was removed, so
        /// an already missing row gives false.
        /// </summary>
        public bool Remove(DownloadState c)
        {
            if (c == null) {
                return false;
            }
            return this.GetDao().DeleteByKey(c.Id) > 0;
        }

        /// <summary>
        /// Any entry not yet Finished is closed as a forced-cancel error; the early return skips an
        /// UpdateAll call when nothing is open.
        /// </summary>
        public void CleanupOnApplicationRestart()
        {
            IDownloadStateDao dao = GetDao();
            List<DownloadState> cancel = dao.Query().Where(x => x.DownloadingState != ProcessState.Finished.Code)
                .ToList();
            if (cancel.Count <= 0) {
                return;
            }
            foreach (DownloadState state in cancel) {
                state.DownloadingState = ProcessState.Finished.Code;
                state.ResultReason = DownloadResult.ErrorForceCancel.Code;
            }
            dao.UpdateAll(cancel);
        }

        public IEnumerable<DownloadState> Select(int userId, int? serverId = null)
        {
            IDownloadStateDao dao = GetDao();
            // Without a server id, entries for every server are returned, newest Id first.
            if (serverId == null) {
                // 指定しない場合は重複があっても全部返す
                return dao.Query().Where(e => e.UserId == userId)
                    .OrderByDescending(e => e.Id);
            }
            return dao.Query().Where(e => e.UserId == userId && e.ServerId == serverId.Value)
                .OrderByDescending(e => e.Id);
        }

        /// <summary>
        /// With no ids, Contains matches nothing, so nothing is selected for deletion.
        /// </summary>
        public int DeleteByIds(params int[] ids)
        {
            IDownloadStateDao dao = GetDao();
            return dao.DeleteAll(dao.Query().Where(e => ids.Contains(e.Id)));
        }

        public int Update(DownloadState ds)
        {
            if (ds == null) {
                return 0;
            }
            return GetDao().Update(ds);
        }

        public int Register(DownloadState ds)
        {
            if (ds == null) {
                return 0;
            }
            return GetDao().Insert(ds);
        }

        public int RegisterAll(IEnumerable<DownloadState> list)
        {
            if (list == null) {
                return 0;
            }
            return GetDao().InsertAll(list);
        }

        /// <summary>
        /// Only entries in one of the cancelable states are touched; each is finished with the
        /// parent batch's result reason, and the updated count is returned.
        /// </summary>
        public int CancelByParent(BatchDownload parent)
        {
            IDownloadStateDao dao = GetDao();
            string[] statesIn = ProcessState.CancelableCodeList;
            List<DownloadState> children = dao.Query().Where(
                x => x.BatchDownloadId == parent.Id
                    && statesIn.Contains(x.DownloadingState)
            ).ToList();
            foreach (DownloadState child in children) {
                child.DownloadingState = ProcessState.Finished.Code;
                child.ResultReason = parent.ResultReason;
            }
            return dao.UpdateAll(children);
        }

        /// <summary>
        /// Joins the type codes with commas, for example codes 1 and 3 give "1,3"; with no types
        /// passed, no type filter is added.
        /// </summary>
        public DownloadState SelectNextEntry(int userId, int serverId, params DownloadType[] type)
        {
            string typesStr = string.Empty;
            foreach (DownloadType t in type) {
                if (typesStr.Length > 0) {
                    typesStr += "," + t.Code;
                } else {
                    typesStr += t.Code;
                }
            }
            IDownloadStateDao dao = this.GetDao();
            IBatchDownloadDao daoB = this.Context.PersistenceManager.SqlHelper.GetBatchDownloadDao();
            string cdef = ProcessState.NotStarted.Code;

            string rawQuery = string.Format("SELECT x.* FROM {0} x JOIN {1} b ON x.{2} = b.{3} ",
                "download_states", "batch_downloads",
                "BatchDownloadId", "Id");
            rawQuery += string.Format("WHERE x.{0} IS NOT NULL AND x.{1} = ? AND x.{2} = ? AND x.{3} = ? ",
                "BatchDownloadId", "DownloadingState", "UserId",
                "ServerId");
            if (typesStr.Length > 0) {
                rawQuery += string.Format("AND b.{0} IN ({1}) ",
                    "DownloadType", typesStr);
            }
            rawQuery += string.Format("ORDER BY x.{0}", "Id");
            // Arguments follow the placeholder order: state, user, server; entries without a batch
            // id are skipped, and the lowest Id wins, or null if none match.
            IEnumerable<DownloadState> result = dao.ExecuteRawQuery(rawQuery, cdef, userId, serverId);
            return result.FirstOrDefault();
        }
    }
}
