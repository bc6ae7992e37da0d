/*
 * Declares the persistence operations for BatchDownload records: lookups by user and server, by
 * key, or the next entry to process, plus registration, update and several deletion paths. Callers
 * see only entities and int or bool results, and the storage lives in the implementing class.
 */
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System.Collections.Generic;

namespace Com.Pelvitia.Bspf.Lib.Cms
{
    /// <summary>
    /// BatchDownloadインスタンスのCRUDを行う
    /// </summary>
    public interface IBatchDownloadManager
    {
        /// <summary>
        /// The type parameter defaults to null, so a caller may leave out the DownloadType
        /// argument.
        /// </summary>
        BatchDownload SelectLatest(int userId, int serverId, DownloadType type = null);

        int Register(BatchDownload e);

        int Update(BatchDownload e);

        BatchDownload RegisterWithDuplicatedCheck(BatchDownload e);

        BatchDownload SelectRegisteredEntity(BatchDownload e);

        int RemoveAll(int userId);

        bool Remove(BatchDownload c);

        int DeleteByIds(IEnumerable<int> ids);

        int DeleteByIdsFinished(IEnumerable<int> ids);

        void CleanupOnApplicationRestart();

        BatchDownload SelectNextEntry(int? userId = null);

        IEnumerable<BatchDownload> SelectList(int userId, int serverId);
        BatchDownload SelectByKey(int key);
    }
}
