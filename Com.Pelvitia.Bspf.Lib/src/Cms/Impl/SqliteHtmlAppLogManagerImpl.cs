/*
 * Stores and manages HTML-app log records in the logging SQLite database, with each member
 * fetching its DAO or connection from the context's LoggingSqlHelper when called. Records enter
 * through Register, are picked per server while still NotStarted for upload by SelectForUploaded,
 * are written back in bulk by UpdateAll, and are purged once their SynchState is Finished, both on
 * application restart and on Optimize. Count and RemoveAll filter by server and/or user.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Com.Pelvitia.Bspf.Lib.Persistence;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Dao.Log;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity.Log;

namespace Com.Pelvitia.Bspf.Lib.Cms.Impl
{
    /// <summary>
    /// HtmlAppLogManager に対するSQLiteベースの実装。
    /// </summary>
    public class SqliteHtmlAppLogManagerImpl : AbsSqliteCacheManagerImpl<HtmlAppLog>, IHtmlAppLogManager
    {
        public SqliteHtmlAppLogManagerImpl(IBspfContext c) : base(c) { }

        /// <summary>
        /// DAO を取得します。
        /// </summary>
        /// <returns>DAO</returns>
        protected IHtmlAppLogDao GetDao() { return this.Context.PersistenceManager.LoggingSqlHelper.GetHtmlAppLogDao(); }

        /// <summary>
        ///エラーレコードをDBに登録します。
        /// </summary>
        /// <param name="log">HtmlAppLog</param>
        public void Register(HtmlAppLog log)
        {
            GetDao().Insert(log);
        }

        /// <summary>
        ///当該ユーザのエラーレコードを全て破棄します。
        /// </summary>
        /// <returns>削除レコード数</returns>
        public int RemoveAll(int userId)
        {
            // Only the table and column names are formatted into the SQL text; the userId value is
            // bound to the ? placeholder when the statement is executed.
            string sql = string.Format("DELETE FROM {0} WHERE {1} = ?"
            , "html_app_logs", "UserId");
            // The value returned by Execute is passed straight back as the removed-record count.
            return this.Context.PersistenceManager.LoggingSqlHelper.GetConnection().Execute(sql, userId);            
        }

        /// <summary>
        ///当該HtmlAppLogを破棄します。
        /// </summary>
        /// <param name="c">対象のHtmlAppLog</param>
        /// <returns>削除された場合true。その他はfalse。</returns>
        public bool Remove(HtmlAppLog c)
        {
            // A null record returns false without touching the database.
            if (c == null) { return false; }

            // True only when the delete by Id affected at least one row, so a record whose Id
            // matches no stored row yields false.
            return GetDao().DeleteByKey(c.Id) > 0;
        }

        /// <summary>
        /// アプリ再起動時の後始末処理。
        /// </summary>
        public void CleanupOnApplicationRestart()
        {
            //終了済みを消す
            var dao = this.GetDao();
            // Only Finished records are deleted; NotStarted and other states stay so they can
            // still be uploaded.
            dao.DeleteAll(dao.Query().Where(x => x.SynchState == ProcessState.Finished.Code));
        }

        /// <summary>
        /// 指定ID（serverI、userIdどちらも省略可能）のレコード数を返します。
        /// </summary>
        /// <param name="serverId">serverId</param>
        /// <param name="userId">User</param>
        /// <returns>件数</returns>
        public int Count(int? serverId = null, int? userId = null)
        {
            var q = this.GetDao().Query();

            // Each filter is added only when its argument has a value, so Count() counts every
            // record and Count(serverId: 3) counts server 3's records across all users.
            if (serverId.HasValue)
            {
                q = q.Where(x => x.ServerId == serverId.Value);
            }
            if (userId.HasValue)
            {
                q = q.Where(x => x.UserId == userId.Value);
            }
            return q.Count();
        }

        /// <summary>
        ///サーバ送信対象のレコードを取得します。
        /// </summary>
        /// <param name="serverId">ServerId</param>
        /// <param name="limit">取得上限</param>
        /// <returns>エラーレコード一覧。最大でも500件までしか取得しません。(デフォルト500件)</returns>
        public IEnumerable<HtmlAppLog> SelectForUploaded(int serverId, int limit = 500)
        {
            // Ordering by Id before Take makes the batch the lowest-Id NotStarted records for the
            // server, capped at limit (500 by default).
            return this.GetDao().Query()
                                .Where(x => x.ServerId == serverId && x.SynchState == ProcessState.NotStarted.Code)
                                .OrderBy(x => x.Id)
                                .Take(limit);
        }


        /// <summary>
        ///更新が発生したエラーレコードをまとめてDBに登録します。
        /// </summary>
        /// <param name="list">エラーレコードリスト</param>
        /// <returns>更新レコード数</returns>
        public int UpdateAll(IEnumerable<HtmlAppLog> list)
        {
            // The count returned is whatever the DAO reports for the bulk update.
            return this.GetDao().UpdateAll(list);
        }


        /// <summary>
        /// 最適化処理を行います。
        /// </summary>
        public void Optimize()
        {
            //終了済みを消す
            var dao = this.GetDao();
            // Same purge of Finished records as CleanupOnApplicationRestart.
            dao.DeleteAll(dao.Query().Where(x => x.SynchState == ProcessState.Finished.Code));
        }

    }
}
