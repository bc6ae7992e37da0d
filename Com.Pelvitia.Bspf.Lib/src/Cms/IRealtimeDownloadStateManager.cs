/*
 * Tracks which DownloadState entries are downloading, checked by entry or by content UUID, and
 * builds a state from a content UUID with optional user and server IDs; ExecuteWithDownloadState
 * takes an async delegate and returns its result type.
 */
using System;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib.Cms
{
    /// <summary>
    /// コンテンツの一括ダウンロードステート管理を行うためのインターフェースです。
    /// </summary>
    public interface IRealtimeDownloadStateManager
    {
        bool IsDownloading(DownloadState ds);

        bool IsDownloading(string uuid);
        void BeginDownloading(DownloadState ds);
        void EndDownloading(DownloadState ds);
        Task<T> ExecuteWithDownloadState<T>(DownloadState ds, Func<Task<T>> fun);
        Lib.Persistence.Entity.DownloadState CreateFrom(string contentUuid, int ?userId=null, int ?serverId=null);
    }
}
