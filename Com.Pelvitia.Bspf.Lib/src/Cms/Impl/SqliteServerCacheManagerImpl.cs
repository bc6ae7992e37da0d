/*
 * Looks up and saves server records and per-user server settings in the main SQLite database,
 * fetching DAOs from the context's SqlHelper on each call. A server can be found by Id, by UUID or
 * by URL; the URL lookup first narrows candidates to those whose Origin is a prefix of the URL and
 * then confirms each with IsSameOrigin. Both InsertOrUpdate overloads pass the object to their DAO
 * and return the same instance they were given.
 */
using System;
using System.Linq;

using Com.Pelvitia.Bspf.Lib.Persistence.Dao;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Persistence;


namespace Com.Pelvitia.Bspf.Lib.Cms.Impl
{
    /// <summary>
    /// ServerCacheManager に対するSQLiteベースの実装。
    /// </summary>
    public class SqliteServerCacheManagerImpl : AbsSqliteCacheManagerImpl<Persistence.Entity.Server>, IServerCacheManager
    {
        public SqliteServerCacheManagerImpl(IBspfContext context) : base(context) { }


        /// <summary>
        /// SqliteのDAOを返却します。
        /// </summary>
        /// <returns></returns>
        protected IServerDao GetDao()
        {
            return this.Context.PersistenceManager.SqlHelper.GetServerDao();
        }

        /// <summary>
        /// Pkid（ZPF：FDCMKEYID相当）からServerを引き当てます。
        /// </summary>
        /// <param name="sid">ServerID</param>
        /// <returns>サーバ連携情報</returns>
        public Persistence.Entity.Server GetServerById(int sid)
        {
            // FirstOrDefault yields null when no server has this Id.
            return GetDao().Query().FirstOrDefault(s => s.Id == sid);
        }

        /// <summary>
        /// UUIDを元に検索します。
        /// </summary>
        /// <param name="uuid">UUID</param>
        /// <returns>サーバ連携情報</returns>
        public Persistence.Entity.Server GetServerByUuid(string uuid)
        {
            // Yields null when no server carries this UUID.
            return GetDao().Query().FirstOrDefault(s => s.ServerUuid == uuid);
        }


        /// <summary>
        /// サーバー設定情報を更新かInsertします。
        /// </summary>
        /// <param name="sv">転送対象サーバ情報</param>
        /// <returns>転送されたサーバ情報</returns>
        public Persistence.Entity.Server InsertOrUpdate(Persistence.Entity.Server sv)
        {
            // A null server returns null and the DAO is never called.
            if (sv == null) { return null; }

            GetDao().InsertOrUpdate(sv);

            return sv;
        }


        /// <summary>
        /// URLからServerを引き当てます。
        /// </summary>
        /// <param name="url">URL</param>
        /// <returns>サーバ連携情報</returns>
        public Persistence.Entity.Server GetServerByUrl(string url)
        {
            // Null or empty URLs return null before any query runs.
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            //schemeが違うとだめなようにする。
            var sl = GetDao().Query().Select(s => s).Where(s => url.StartsWith(s.Origin)).ToList();

            // Candidates are servers whose Origin is a plain string prefix of url, so an origin
            // stored with a different scheme never matches; no candidates means null.
            if (sl.Count <= 0)
            {
                return null;
            }

            // A prefix match alone is not accepted: the first candidate, in list order, that also
            // passes IsSameOrigin is returned.
            foreach (var sv in sl)
            {
                if (sv.IsSameOrigin(url))
                {
                    return sv;
                }
            }

            // Reached when every prefix candidate fails IsSameOrigin.
            return null;
        }


        /// <summary>
        /// ユーザとサーバに依存するサーバ設定を取得します。
        /// </summary>
        /// <param name="u">ユーザー情報</param>
        /// <param name="s">サーバー情報</param>
        /// <returns>ユーザーとサーバーに依存するサーバの設定情報</returns>
        public UserServerSetting GetUserServerSetting(User u, Persistence.Entity.Server s)
        {
            var dao = this.Context.PersistenceManager.SqlHelper.GetUserServerSettingDao();

            // Both the user Id and the server Id must match; null is returned when no setting
            // exists for the pair.
            return dao.Query().Where(x => x.UserId == u.Id && x.ServerId == s.Id).FirstOrDefault();
        }


        /// <summary>
        /// ユーザサーバ設定情報を転送します。
        /// </summary>
        /// <param name="uss">ユーザサーバ設定情報</param>
        /// <returns>転送したユーザサーバ設定情報</returns>
        public UserServerSetting InsertOrUpdate(UserServerSetting uss)
        {

            var dao = this.Context.PersistenceManager.SqlHelper.GetUserServerSettingDao();
            // The setting instance passed in is handed to the DAO and returned unchanged as the
            // result.
            dao.InsertOrUpdate(uss);

            return uss;
        }





    }
}
