/*
 * Stores and looks up batch download records in SQLite through a DAO taken from the context's
 * persistence manager on each call. RegisterWithDuplicatedCheck reuses a still-remaining record
 * for the same user and server instead of inserting a duplicate, but always inserts Update
 * downloads. SelectNextEntry hands out not-started records oldest first.
 * CleanupOnApplicationRestart marks unfinished records as force-cancelled so that no in-progress
 * state survives a restart.
 */
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Pelvitia.Bspf.Lib.Persistence.Dao;

namespace Com.Pelvitia.Bspf.Lib.Cms.Impl {
    public class SqliteBatchDownloadManagerImpl : AbsSqliteCacheManagerImpl<BatchDownload>, IBatchDownloadManager {
        public SqliteBatchDownloadManagerImpl(IBspfContext context)
        : base(context) {
        }

        protected IBatchDownloadDao GetDao() {
            return Context.PersistenceManager.SqlHelper.GetBatchDownloadDao();
        }

        /// <summary>
        /// A null type falls back to AllInSite. Among matching rows the highest Id wins, so with
        /// ids 3 and 7 the result is 7; with no match the result is null.
        /// </summary>
        public BatchDownload SelectLatest(int userId, int serverId, DownloadType type = null) {
            if (type == null) type = DownloadType.AllInSite; // default
            string t = type.Code;
            return GetDao().Query().Where(e => e.UserId == userId && e.ServerId == serverId && e.DownloadType == t).OrderByDescending(e => e.Id)
                .FirstOrDefault();
        }

        public int Register(BatchDownload e) {
            if (e == null) return 0;
            return GetDao().Insert(e);
        }

        public int Update(BatchDownload e) {
            if (e == null) return 0;
            return GetDao().Update(e);
        }

        /// <summary>
        /// Returns either an existing record or e itself after inserting it, so callers should keep
        /// the returned object. For AllInSite, a match needs only the same user, server, type and a
        /// remaining state. Other non-Update types must also match Uuid.
        /// </summary>
        public BatchDownload RegisterWithDuplicatedCheck(BatchDownload e) {
            if (e == null) return null;
            if (e.DownloadTypeAsDownloadType == DownloadType.AllInSite) {
                var remainList =
                    SelectList(e.UserId, e.ServerId)
                    .Where(x => ProcessState.RemainCodeList.Contains(x.DownloadingState) && x.DownloadType == e.DownloadType)
                    .OrderByDescending(x => x.Id);
                // 残っているならそれを返す
                var remainEntity = remainList.FirstOrDefault();
                if (remainEntity != null) return remainEntity;

                // ないなら登録
                Register(e);
                return e;
            } else if (e.DownloadTypeAsDownloadType == DownloadType.Update) {
                // そもそもDownloadTypeがUpdateは一つしか存在しないので常に登録
                Register(e);
                return e;
            } else {
                // 項目が一致しているモノを検索
                var registeredEntity = SelectRegisteredEntity(e);
                if (registeredEntity != null) return registeredEntity;
                // ないなら登録
                Register(e);
                return e;
            }
        }

        /// <summary>
        /// Returns the newest remaining record with the same user, server, type and Uuid, or null
        /// if there is none.
        /// </summary>
        public BatchDownload SelectRegisteredEntity(BatchDownload e) {
            var downloadType = e.DownloadType;
            var uuid = e.Uuid;
            var registeredEntity = SelectList(e.UserId, e.ServerId)
                .Where(x => ProcessState.RemainCodeList.Contains(x.DownloadingState) && x.DownloadType == downloadType && x.Uuid == uuid)
                .OrderByDescending(x => x.Id)
                .FirstOrDefault();
            return registeredEntity;
        }

        /// <summary>
        /// Deletes the user's records across all servers and states, binding userId as a parameter.
        /// Returns the affected row count.
        /// </summary>
        public int RemoveAll(int userId) {
            string sql = "DELETE FROM batch_downloads WHERE UserId = ?";
            return Context.PersistenceManager.SqlHelper.GetConnection().Execute(sql, userId);
        }

        public bool Remove(BatchDownload c) {
            if (c == null) return false;
            return GetDao().Delete(c) > 0;
        }

        /// <summary>
        /// A null list yields 0. Ids with no matching row are ignored.
        /// </summary>
        public int DeleteByIds(IEnumerable<int> ids) {
            if (ids == null) return 0;

            var dao = GetDao();
            return dao.DeleteAll(dao.Query().Where(x => ids.Contains(x.Id)));
        }

        /// <summary>一括ダウンロードテーブル削除(終了のみ)</summary>
        public int DeleteByIdsFinished(IEnumerable<int> ids)
        {
            if (ids == null) return 0;
            var dao = GetDao();
            // ロード中はダウンロード、アップデートに影響するので消さない
            return dao.DeleteAll(dao.Query().Where(x => ids.Contains(x.Id) && ProcessState.DeletableCodeList.Contains(x.DownloadingState)));
        }

        /// <summary>
        /// Every record not yet Finished, including not-started ones, ends up Finished with
        /// ErrorForceCancel. An empty result skips the update call.
        /// </summary>
        public void CleanupOnApplicationRestart() {
            var dao = GetDao();
            var list = dao.Query().Where(x => x.DownloadingState != ProcessState.Finished.Code).ToList();
            if (list.Count <= 0) return;
            foreach (var s in list) {
                s.DownloadingState = ProcessState.Finished.Code;
                s.ResultReason = DownloadResult.ErrorForceCancel.Code;
            }
            dao.UpdateAll(list);
        }

        /// <summary>
        /// Picks the lowest Id among NotStarted records, optionally limited to one user. Returns
        /// null when nothing is waiting.
        /// </summary>
        public BatchDownload SelectNextEntry(int? userId = null) {
            var dao = GetDao();
            var state = ProcessState.NotStarted.Code;
            var query = dao.Query()
                .Where(x => x.DownloadingState == state)
                .OrderBy(x => x.Id);
            if (userId != null) {
                query = query.Where(x => x.UserId == userId.Value);
            }
            return query.FirstOrDefault();
        }

        /// <summary>
        /// Ordered newest first, which the duplicate lookups rely on when they take the first
        /// match.
        /// </summary>
        public IEnumerable<BatchDownload> SelectList(int userId, int serverId) {
            return GetDao().Query().Where(x => x.UserId == userId && x.ServerId == serverId).OrderByDescending(x => x.Id);
        }

        public BatchDownload SelectByKey(int key) {
            return GetDao().GetByKey(key);
        }
    }
}
