/*
 * Tracks which downloads are in progress by key, so the same content is not downloaded twice at
 * once for one user and server. BeginDownloading adds an entry and throws if one exists, and
 * EndDownloading removes it. ExecuteWithDownloadState wraps an async call between the two.
 */
using Com.Pelvitia.Bspf.Lib.Exceptions;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib.Cms.Impl
{
    /// <summary>
    /// Keeps the download state in one process only, so it is empty after a restart. The dictionary
    /// is guarded by a lock on itself.
    /// </summary>
    public class MemoryRealtimeDownloadStateManagerImpl : IRealtimeDownloadStateManager
    {
        public readonly IBspfContext Context;

        private readonly Dictionary<string, DownloadState> KeyMap = new Dictionary<string, DownloadState>();

        public MemoryRealtimeDownloadStateManagerImpl(IBspfContext c)
        {
            this.Context = c;
        }

        /// <summary>
        /// Joins user, server and content uuid with double underscores; user 5, server 2 and uuid
        /// "a1" give "5__2__a1".
        /// </summary>
        protected virtual string CreateKey(DownloadState ds)
        {
            return string.Format("{0}__{1}__{2}", ds.UserId, ds.ServerId, ds.ContentUuid);
        }

        public bool IsDownloading(DownloadState ds)
        {
            string key = this.CreateKey(ds);
            lock (KeyMap)
            {
                return KeyMap.ContainsKey(key);
            }
        }

        /// <summary>
        /// Fills in the user and server from the current login and server through CreateFrom.
        /// </summary>
        public bool IsDownloading(string uuid)
        {
            return IsDownloading(CreateFrom(uuid));
        }

        public void BeginDownloading(DownloadState ds)
        {
            // The check and the add share one lock, so two threads cannot both pass the check.
            // Calling IsDownloading here re-enters the same lock on the same thread, which C#
            // locks allow.
            lock (KeyMap)
            {
                if(this.IsDownloading(ds))
                {
                    throw new BspfAlreadyProcessingException();
                }
                string key = this.CreateKey(ds);
                KeyMap.Add(key, ds);
            }
        }

        public void EndDownloading(DownloadState ds)
        {
            string key = this.CreateKey(ds);
            lock (KeyMap)
            {
                // Removing a key that is not present does nothing.
                KeyMap.Remove(key);
            }
        }

        public async Task<T> ExecuteWithDownloadState<T>(DownloadState ds, Func<Task<T>> fun)
        {
            {
                // Begin runs outside the try, so if it throws because the key is taken, the
                // finally does not remove the other caller's entry. No lock is held while the call
                // is awaited.
                this.BeginDownloading(ds);
                try
                {
                    return await fun();
                }
                finally
                {
                    this.EndDownloading(ds);
                }
            }
        }

        public DownloadState CreateFrom(string contentUuid, int? userId = default(int?), int? serverId = default(int?))
        {
            // Missing ids default to the context's logged-in user and current server.
            if(!userId.HasValue)
            {
                userId = Context.LoginInfo.UserId;
            }
            if (!serverId.HasValue)
            {
                serverId = this.Context.Server.Id;
            }
            return new DownloadState
            {
                ContentUuid = contentUuid,
                UserId = userId.Value,
                ServerId = serverId.Value
            };
        }
    }
}
