/*
 * Declares persistence operations for DownloadState records: selection by user with an optional
 * server, single and bulk registration, update, and deletion by id or user. It also cancels states
 * tied to a parent BatchDownload and picks the next entry.
 */
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System.Collections.Generic;

namespace Com.Pelvitia.Bspf.Lib.Cms
{
    /// <summary>
    /// DownloadStateインスタンスのCRUDを行う
    /// </summary>
    public interface IDownloadStateManager
    {
        int RemoveAll(int userId);

        bool Remove(DownloadState c);

        void CleanupOnApplicationRestart();

        IEnumerable<DownloadState> Select(int userId, int? serverId = null);

        int DeleteByIds(params int[] ids);

        int Update(DownloadState ds);

        int Register(DownloadState ds);

        int RegisterAll(IEnumerable<DownloadState> list);

        int CancelByParent(BatchDownload parent);

        /// <summary>
        /// The type is a params array, so a call may pass zero, one or several DownloadType values.
        /// </summary>
        DownloadState SelectNextEntry(int userId, int serverId, params DownloadType[] type);
    }
}
