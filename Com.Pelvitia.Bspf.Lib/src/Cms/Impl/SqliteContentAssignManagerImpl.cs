using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Com.Pelvitia.Bspf.Lib.Persistence.Dao;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System.Threading.Tasks;
using Com.Pelvitia.Bspf.Lib.Util;
namespace Com.Pelvitia.Bspf.Lib.Cms.Impl
{
    /// <summary>
    /// Implementation of Content Assign Manager with SQLite.
    /// </summary>
    public class SqliteContentAssignManagerImpl : AbsSqliteCacheManagerImpl<ContentAssign>, IContentAssignManager
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="c">Context</param> 
        public SqliteContentAssignManagerImpl(IBspfContext c) : base(c)
        {
            // No per-user limit by default; only the overall address range bounds assignments.
            MaxHostsPerUser = int.MaxValue;

            MinimumHost = new LoopbackIpV4HostInfo("127.0.0.2");
            MaximumHost = new LoopbackIpV4HostInfo("127.0.0.100");
            // Matches the size of the default range: .2 through .100 inclusive is 99 addresses.
            MaxHostsPerApplication = 99;
        }
        /// <summary>
        /// Get the host contentassign dao.
        /// </summary>
        /// <returns>the host contentassign dao</returns>
        protected IContentAssignDao GetDao()
        {
            return Context.PersistenceManager.SqlHelper.GetContentAssignDao();
        }

        /// <summary>
        /// Remove all assignment for the user.
        /// </summary>
        /// <param name="userId">ID of the user.</param>
        /// <returns>the number of records removed</returns>
        public int RemoveAll(int userId)
        {
            IContentAssignDao dao = GetDao();
            var lst = dao.Query().Where(e => e.UserId == userId);
            var count = 0;
            foreach (var a in lst)
            {
                bool result = Remove(a);
                if (result)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Remove the Content Assign to release an host.
        /// </summary>
        /// <param name="c">the Content Assign to remove</param>
        /// <returns>true to remove, otherwise false.</returns>
        public bool Remove(ContentAssign c)
        {
            if (c == null || c.IsIdValid == false)
            {
                return false;
            }
            // Remove Cached Content file
            Task.Run(() =>
            {
                var fileinfo = Context.Settings.GetFileOfEncryptedLocalStorage(ContentUtil.CreateConditionEntityFrom(c));
                if (fileinfo != null)
                {
                    fileinfo.Delete();
                }
            });
            // The return value reflects only whether the database row was deleted.
            return GetDao().Delete(c) > 0;
        }
        /// <summary>
        /// Remove the Content Assign by Content instance to release an host.
        /// </summary>
        /// <param name="c">the Content Assign to remove by Content</param>
        /// <returns>true to remove, otherwise false.</returns>
        public bool RemoveByContent(Content c)
        {
            if (c?.UserId == null || c.ServerId == null) return false;
            var dao = GetDao();
            var lst = dao.Query().Where(x => x.ContentUuid == c.ContentUuid && x.ServerId == c.ServerId.Value && x.UserId == c.UserId.Value);
            bool result = false;
            foreach (var a in lst)
            {
                // True if at least one matching record was removed; every match is still attempted
                // because |= does not short-circuit.
                result |= Remove(a);
            }
            return result;
        }
        /// <summary>
        /// Get ContentAssign by Content
        /// </summary>
        /// <param name="c">Content</param>
        /// <returns>ContentAssign</returns>
        public ContentAssign getByContent(Content c)
        {
            if (c?.UserId == null || c.ServerId == null) return null;
            var dao = GetDao();
            var lst = dao.Query().Where(x => x.ContentUuid == c.ContentUuid && x.ServerId == c.ServerId.Value && x.UserId == c.UserId.Value);
            // Count() and First() each run the query; a single FirstOrDefault() would give the
            // same result.
            if (lst.Count() <= 0)
            {
                return null;
            }
            return lst.First();
        }
        /// <summary>
        /// Select Content Assign entities.
        /// </summary>
        /// <param name="userId">user ID</param>
        /// <param name="serverId">server ID(nullable)</param>
        /// <returns>Content Assign entities</returns>
        public IEnumerable<ContentAssign> Select(int userId, int? serverId = null)
        {
            IContentAssignDao dao = GetDao();
            if (serverId == null)
            {
                return dao.Query().Where(e => e.UserId == userId);
            }
            return dao.Query().Where(e => e.UserId == userId && e.ServerId == serverId.Value);
        }
        /// <summary>
        /// Delete Content Assign entities by ids.
        /// </summary>
        /// <param name="ids">ids</param>
        /// <returns>count</returns>
        public int DeleteByIds(params int[] ids)
        {
            IContentAssignDao dao = GetDao();
            // An empty ids array matches nothing and deletes no rows.
            return dao.DeleteAll(dao.Query().Where(e => ids.Contains(e.Id)));
        }

        /// <summary>
        /// Get the number of hosts which(already used for cache) could be used additionally.
        /// </summary>
        /// <returns>The number of hosts which could be used additionally.</returns>
        public int GetRemainingQuantity()
        {
            IContentAssignDao dao = GetDao();
            var count = dao.Query().Count();
            // Can go negative if more records exist than MaxHostsPerApplication, for example after
            // the property is lowered.
            return MaxHostsPerApplication - count;
        }
        #region LoopbackIpV4HostInfo

        /// <summary>
        /// Lock object for creating a new record.
        /// </summary>
        private static readonly object LOCKED_FOR_NEW_RECORD = new object();


        #endregion
        /// <summary>
        /// Maximum number of hosts which is assigned a user at the same time.
        /// </summary>
        public int MaxHostsPerUser { get; set; }

        /// <summary>
        /// Maximum number of hosts which could be used for all.
        /// </summary>
        public int MaxHostsPerApplication { get; set; }
        /// <summary>
        /// The minimum value of hosts used for CMS.
        /// </summary>
        public LoopbackIpV4HostInfo MinimumHost { get; set; }
        /// <summary>
        /// Maximum value of hosts used for CMS.
        /// </summary>
        public LoopbackIpV4HostInfo MaximumHost { get; set; }
        /// <summary>
        /// Assign a host to the content.
        /// </summary>
        /// <param name="c">The content to assign.</param>
        /// <returns>the assgined content, or null if assign failure.</returns>
        public ContentAssign AssignHost(Content c)
        {
            if (c == null)
            {
                return null;
            }
            if (c.UserId == null)
            {
                return null;
            }
            IContentAssignDao dao = GetDao();
            return LoadOrCreate(dao, c);
        }
        /// <summary>
        /// Get the content assignment record.
        /// </summary>
        /// <param name="dao">the dao of the content assignment.</param>
        /// <param name="c">the content to assign.</param>
        /// <returns>the content assignment record.</returns>
        /// <exception cref="AssignFailureException">The number of assigned hosts are over "MaxHostsPerUser" or "MaxHostsPerApplication".</exception>
        protected virtual ContentAssign LoadOrCreate(IContentAssignDao dao, Content c)
        {

            // The lookup, quota checks and insert must run as one step; without the lock two
            // callers could both see no record, or both pick the same free address.
            lock (LOCKED_FOR_NEW_RECORD)
            {
                // An existing assignment is reused and its access time refreshed instead of taking
                // another address.
                var exists = dao.Select(c);
                if (exists != null)
                {
                    // already exists
                    exists.LastAccessedAt = DateTime.Now;
                    dao.Update(exists);
                    return exists;
                }

                // check per user record quota
                var lst = dao.Query().Where(x => x.UserId == c.UserId.Value);
                // The per-user check runs only for new records, so a content that already has an
                // assignment is always returned even when the user is at the limit.
                if (lst.Count() >= MaxHostsPerUser)
                {
                    throw new AssignFailureException("Could not assign host to the conetnt '" + c.ContentUuid + "' as over max record count per user.");
                }

                // createnew record
                // calculate new host info
                var host = CalculateNewHost(dao);

                // The overall limit is enforced by running out of addresses between MinimumHost
                // and MaximumHost, not by comparing against MaxHostsPerApplication.
                if (host == null)
                {
                    throw new AssignFailureException("Could not assign host to the conetnt '" + c.ContentUuid + "' as over max record count of all.");
                }
                ContentAssign newOne = new ContentAssign
                {
                    ContentName = c.ContentName,
                    ContentType = c.ContentType,
                    ContentUuid = c.ContentUuid,
                    HostName = host,
                    Port = Context.Service.WebServer.Port,
                    LastAccessedAt = DateTime.Now,
                    UserId = c.UserId.Value,
                    ServerId = c.ServerId == null ? -1 : c.ServerId.Value,
                };
                dao.Insert(newOne);
                return newOne;
            }
        }
        /// <summary>
        /// Calculate the new host information to create a new ContentAssign entity.
        /// </summary>
        /// <param name="dao">the content assign dao.</param>
        /// <returns>the new host string; or null if no more hosts.</returns>
        protected virtual string CalculateNewHost(IContentAssignDao dao)
        {
            var query = dao.Query();
            var lst = query.Select(x => x).ToList();
            if (lst.Count <= 0)
            {
                // With no records the range starts at MinimumHost.
                return MinimumHost.ToHostString();
            }
            List<LoopbackIpV4HostInfo> infoset = new List<LoopbackIpV4HostInfo>(lst.Count);
            foreach (var e in lst)
            {
                infoset.Add(new LoopbackIpV4HostInfo(e.HostName));
            }
            // Sorting by Data is required for the gap scan below, which walks addresses in
            // ascending order and compares each with the expected next one.
            infoset.Sort();

            LoopbackIpV4HostInfo next = null;
            foreach (var t in infoset)
            {
                if (next == null)
                {
                    // The first (lowest) entry seeds the expected address; if MinimumHost itself
                    // is free it is offered first.
                    if (t > MinimumHost)
                    {
                        return MinimumHost.ToHostString();
                    }
                    next = t.GetNext();
                    continue;
                }
                if (t == next)
                {
                    next = t.GetNext();
                    // Stop as soon as the expected address passes MaximumHost; the check after the
                    // loop then turns this into null.
                    if (next > MaximumHost)
                    {
                        break;
                    }
                    continue;
                }
                // A gap was found: the lowest free address is returned, so released addresses are
                // reused before the range grows. Example: in use .2, .3, .5 gives .4.
                return next.ToHostString();
            }
            // Reached when every used address is contiguous; the next one after the highest is
            // offered unless it passes MaximumHost. Example: .2 through .100 all used gives .101,
            // so null.
            if (next > MaximumHost)
            {
                return null;
            }
            return next.ToHostString();
        }


        /// <summary>
        /// Information of Loopback IPv4 address and hosts.
        /// </summary>
        public class LoopbackIpV4HostInfo : IComparable<LoopbackIpV4HostInfo>
        {

            /// <summary>
            /// Content of Hostname and IP Address as usigned number.
            /// </summary>
            public readonly long Data;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="strIp">string style IP Address. (like "127.0.0.2")</param>
            public LoopbackIpV4HostInfo(string strIp)
            {
                this.Data = Parse(strIp);
            }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="lngIp">long style none-signed IP Address.</param>
            public LoopbackIpV4HostInfo(long lngIp)
            {
                this.Data = lngIp;
            }
            /// <summary>
            /// Create the next LoopbackIpV4HostInfo value..
            /// </summary>
            /// <param name="skip">number of skip.</param>
            /// <returns>the next LoopbackIpV4HostInfo value.</returns>
            public LoopbackIpV4HostInfo GetNext(int skip = 1)
            {
                return new LoopbackIpV4HostInfo(this.Data + skip);
            }

            /// <summary>
            /// Parse IPAddress string and convert to long value.
            /// </summary>
            /// <param name="strIp">Target IP Address string to convert to long value.</param>
            /// <returns>Converted long value of the IP Address string.</returns>
            public static long Parse(string strIp)
            {
                var strHexs = strIp.Trim().Split('.');
                long lngIp = 0;
                for (int i = 0; i < strHexs.Length; i++)
                {
                    var iH = long.Parse(strHexs[i]);
                    if (i == 0)
                    {
                        lngIp += iH << 24;
                    }
                    else if (i == 1)
                    {
                        lngIp += iH << 16;
                    }
                    else if (i == 2)
                    {
                        lngIp += iH << 8;
                    }
                    else
                    {
                        lngIp += iH;
                    }
                }
                return lngIp;
            }

            /// <summary>
            /// Convert to IP Address string.
            /// </summary>
            /// <returns>IP Address string (ex. "127.0.0.2").</returns>
            public string ToHostString()
            {
                return ToHostString(Data);
            }

            /// <summary>
            /// Convert to IP Address string.
            /// </summary>
            /// <param name="src">Target long value.</param>
            /// <returns>IP Address string (ex. "127.0.0.2").</returns>
            public static string ToHostString(long src)
            {
                string strRet = "";
                for (int i = 0; i < 4; i++)
                {
                    if (i == 0)
                    {
                        strRet += ((src >> 24) & 0xFF);
                    }
                    else if (i == 1)
                    {
                        strRet += "." + ((src >> 16) & 0xFF);
                    }
                    else if (i == 2)
                    {
                        strRet += "." + ((src >> 8) & 0xFF);
                    }
                    else
                    {
                        strRet += "." + ((src) & 0xFF);
                    }
                }
                return strRet;
            }
            /// <summary>
            /// Less than operator.
            /// </summary>
            /// <param name="x">the compare target instance.</param>
            /// <param name="y">the compare source instance.</param>
            /// <returns>true if x is less than y, otherwise false.</returns>
            public static bool operator <(LoopbackIpV4HostInfo x, LoopbackIpV4HostInfo y)
            {
                // Comparison operators read Data directly, so a null operand throws; only == and
                // != handle null.
                return x.Data < y.Data;
            }
            /// <summary>
            /// Less than or equal operator.
            /// </summary>
            /// <param name="x">the compare target instance.</param>
            /// <param name="y">the compare source instance.</param>
            /// <returns>true if x is less than or equal y, otherwise false.</returns>
            public static bool operator <=(LoopbackIpV4HostInfo x, LoopbackIpV4HostInfo y)
            {
                return x.Data <= y.Data;
            }
            /// <summary>
            /// More than operator.
            /// </summary>
            /// <param name="x">the compare target instance.</param>
            /// <param name="y">the compare source instance.</param>
            /// <returns>true if x is more than y, otherwise false.</returns>
            public static bool operator >(LoopbackIpV4HostInfo x, LoopbackIpV4HostInfo y)
            {
                return x.Data > y.Data;
            }
            /// <summary>
            /// More than or equal operator.
            /// </summary>
            /// <param name="x">the compare target instance.</param>
            /// <param name="y">the compare source instance.</param>
            /// <returns>true if x is more than or equal y, otherwise false.</returns>
            public static bool operator >=(LoopbackIpV4HostInfo x, LoopbackIpV4HostInfo y)
            {
                return x.Data >= y.Data;
            }
            /// <summary>
            /// Equal operator.
            /// </summary>
            /// <param name="x">the compare target instance.</param>
            /// <param name="y">the compare source instance.</param>
            /// <returns>true if x is equal y, otherwise false.</returns>
            public static bool operator ==(LoopbackIpV4HostInfo x, LoopbackIpV4HostInfo y)
            {
                if (ReferenceEquals(x, y)) { return true; }
                if ((object)x == null || (object)y == null) { return false; }

                return x.Equals(y);
            }
            /// <summary>
            /// Not equal operator.
            /// </summary>
            /// <param name="x">the compare target instance.</param>
            /// <param name="y">the compare source instance.</param>
            /// <returns>true if x is not equal y, otherwise false.</returns>
            public static bool operator !=(LoopbackIpV4HostInfo x, LoopbackIpV4HostInfo y)
            {
                return !(x == y);
            }

            /// <summary>
            /// Check whether equal obj.
            /// </summary>
            /// <param name="obj">the compare targett obj.</param>
            /// <returns>true if obj is equal this instance, otherwise false.</returns>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    // Compared with null this returns false; a non-null object of another type
                    // makes peer null and throws when Data is read.
                    return base.Equals(obj);
                }
                LoopbackIpV4HostInfo peer = obj as LoopbackIpV4HostInfo;
                return this.Data == peer.Data;
            }
            /// <summary>
            /// Get hash code.
            /// </summary>
            /// <returns>hash code.</returns>
            public override int GetHashCode()
            {
                // The hash uses object identity, not Data, so two equal values can hash
                // differently; keep instances out of hash-based sets and dictionary keys.
                return base.GetHashCode();
            }

            /// <summary>
            /// Compare to other value.
            /// </summary>
            /// <param name="other">the source instance.</param>
            /// <returns>-1 if this is less than other, 1 if this is more than other, otherwise 0 as equal.</returns>
            public int CompareTo(LoopbackIpV4HostInfo other)
            {
                // Ordering is by Data alone, matching the numeric order of the address.
                if (this < other)
                {
                    return -1;
                }
                if (this > other)
                {
                    return 1;
                }
                return 0;
            }
        }
    }
}
