/*
 * Keeps a local SQLite copy of users, tenants and tenant-server settings, and checks offline
 * logins against that copy. TryLogin finds the user by login name and checks the password against
 * the stored encrypted value. It then checks the user's valid period, the context's server, the
 * tenant-server setting's offline flag and the cache expiry, and returns the user, returns null or
 * throws LoginFailureException. RegisterOrUpdateUser encrypts passwords with the same key bytes
 * TryLogin decrypts with, so users must be stored through it for offline login to match. The
 * remaining methods store or look up tenants and tenant-server settings, and attach a tenant to a
 * user.
 */
using Com.Pelvitia.Bspf.Lib.Exceptions;
using Com.Pelvitia.Bspf.Lib.Persistence.Dao;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Util;
using SQLite;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib.Cms.Impl {

    /// <summary>
    /// SQLite格納のユーザキャッシュ管理を実装したクラスです。<br/>
    /// cfm-5010 ユーザキャッシュ管理機能 Impl
    /// </summary>
    public class SqliteUserCacheManagerImpl : AbsSqliteCacheManagerImpl<User>, IUserCacheManager
    {

        /// <summary>
        /// ラムダ式をキャッシュ
        /// </summary>
        private static readonly Func<User> FUNC_NULL = () => null;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="context">識別子管理情報</param>
        public SqliteUserCacheManagerImpl(IBspfContext context) : base(context)
        {
        }

        /// <summary>
        /// Daoオブジェクトを取得します。<br/>
        /// </summary>
        /// <returns></returns>
        protected IUserDao GetDao() 
        {
            // The DAO is fetched from the context's persistence manager on every call, so each
            // method uses whichever SQL helper the context holds at that moment.
            return this.Context.PersistenceManager.SqlHelper.GetUserDao();
        }

        /// <summary>
        /// ログインしていいかどうかを判定します。<br/>
        /// ・入力されたログインユーザを特定<br/>
        /// ・ログイン可能期間内か判定<br/>
        /// ・AP端末でのみ行われる処理であり、IBspfContext.CurrentServerが使われる想定(CurrentTenantを使わない)<br/>
        /// ・DBキャッシュが期限切れの場合は、オフラインログインは行わない
        /// </summary>
        /// <param name="loginName">ログインしようとしているユーザのアカウント名</param>
        /// <param name="password">ログインしようとしているユーザのパスワード(暗号化されていないもの)</param>
        /// <returns></returns>
        public async Task<User> TryLogin(string loginName, string password)
        {
            // 引数がNULLの場合は何もしない
            if (string.IsNullOrEmpty(loginName) || string.IsNullOrEmpty(password))
            { 
                // A null or empty login name or password gives a task whose result is null, and no
                // database lookup is made.
                return await Task.Run(FUNC_NULL);
            }
            var dao = GetDao();
            // The login name must match exactly; if several rows share it, FirstOrDefault takes
            // the first row the query returns.
            TableQuery<User> query = dao.Query().Where(x => x.LoginName == loginName);
            // 見つからない場合は、NULLなので、オフラインログインできるかどうかは、呼び出し元で判断する
            var user = query.FirstOrDefault();
            if (user == null) 
            {
                // An unregistered user yields null rather than an exception, so the caller decides
                // what follows.
                Logger.Debug("The user '" + loginName + "' is not registered.");
                return await Task.Run(FUNC_NULL); 
            }
            // ログインパスワードが暗号化されていることを想定
            var o_password = EncryptUtil.DecroptStringFromBase64(user.Password,Encoding.UTF8.GetBytes("ENCRYPTION_KEY_PLACEHOLDER"));
            // The stored password is decrypted with the same UTF-8 key bytes used in
            // RegisterOrUpdateUser and must equal User.GetDigest of "loginName:password". For
            // login "alice" with "pw", it is compared with the digest of "alice:pw". A mismatch
            // returns null.
            if (o_password != User.GetDigest(loginName + ":" + password)) {
                return null;
            }
            // Local time is compared with the period bounds; a null bound makes its comparison
            // false, so that side of the period is open.
            DateTime now = DateTime.Now;
            // ログインできる期間かどうか判定する。
            if (now < user.ValidPeriodStartAt || now > user.ValidPeriodEndAt)
            { 
                string erroMessage = "The user '" + loginName + "' is out of range of logging in.";
                Logger.Debug(erroMessage);
                // A user outside the valid period throws with code 403, unlike the not-found and
                // wrong-password cases, which return null.
                throw new LoginFailureException(erroMessage, 403); 
            }
            // The setting is chosen by the context's Server, not by any tenant held in the
            // context.
            var server = this.Context.Server;
            if (server == null) 
            { 
                Logger.Debug("Server is null.");
                return await Task.Run(FUNC_NULL); 
            }
            // A user without a TenantId yields null, because the setting lookup below needs a
            // tenant id.
            if (server == null || user.TenantId==null)
            { 
                Logger.Debug("The user '" + loginName + "' belong to no tenant.");
                return await Task.Run(FUNC_NULL); 
            }

            var tssDao = this.Context.PersistenceManager.SqlHelper.GetTenantServerSettingDao();
            // The setting row is keyed by the user's tenant id and the context server's id.
            TableQuery<TenantServerSetting> query2 = tssDao.Query()
                .Where(x => x.TenantId == user.TenantId.Value && x.ServerId == Context.Server.Id);
            TenantServerSetting tss = query2.FirstOrDefault();
            // TenantserverSettiingがNULLの場合はオフラインログインできない
            if (tss == null)
            { 
                // With no setting for that tenant and server pair, offline login yields null.
                Logger.Debug("TenantServerSetting is null.");
                return await Task.Run(FUNC_NULL); 
            }
            // オフラインログイン可能な組織かどうか判定する
            if (!tss.IsOfflineAuthenticationEnabled)
            {
                // A tenant whose setting disables offline authentication throws with code 403.
                string errorMessage = "This tenant (id = "+ tss.Id + ", uuid = "+tss.TenantUuid + ") does not permit offline login.";
                Logger.Debug(errorMessage);
                throw new LoginFailureException(errorMessage, 403);
            }
            // キャッシュ有効期限内かどうかを判定する。
            if (DateTime.Now > tss.CalculateExpiredAt(user.LastLoginOnlineAt))
            {
                // The setting computes the expiry from the user's last online login time. Once now
                // is past it, login throws 403 with that expiry in the message.
                string errorMessage = "This user is permitted offline login until '" + tss.CalculateExpiredAt(user.LastLoginOnlineAt) + "'.";
                Logger.Debug(errorMessage);
                throw new LoginFailureException(errorMessage, 403);
            }
            #region なりすまし防止対応が戻された場合は元に戻す
            // A start of exactly 0001-01-01 becomes 0001-01-02 and an end of exactly 9999-12-31
            // becomes 9999-12-30, keeping the time of day. Only the returned object changes;
            // nothing is written to the database here.
            if (user.ValidPeriodStartAt.HasValue && user.ValidPeriodStartAt.Value.Year == 1)
            {
                if (user.ValidPeriodStartAt.Value.Month == 1)
                {
                    if (user.ValidPeriodStartAt.Value.Day == 1)
                    {
                        user.ValidPeriodStartAt = user.ValidPeriodStartAt.Value.AddDays(1);
                    }
                }
            }
            if (user.ValidPeriodEndAt.HasValue && user.ValidPeriodEndAt.Value.Year == 9999)
            {
                if (user.ValidPeriodEndAt.Value.Month == 12)
                {
                    if (user.ValidPeriodEndAt.Value.Day == 31)
                    {
                        user.ValidPeriodEndAt = user.ValidPeriodEndAt.Value.AddDays(-1);
                    }
                }
            }
            #endregion
            // The returned user still carries the encrypted Password value from the database.
            return user;
        }

        /// <summary>
        /// 渡されたUserのインスタンスと同一キーを持つDBの永続データがなければ挿入し、あれば更新します。<br/>
        /// </summary>
        /// <param name="user">挿入もしくは更新するUserのインスタンス</param>
        public void RegisterOrUpdateUser(User user,bool encPasswd=true)
        {
            // A null user is ignored silently, while a user without a login name throws
            // ArgumentException.
            if (user == null) { return; }
            if (string.IsNullOrEmpty(user.LoginName)) { throw new ArgumentException("LoginName is required."); }
            // With encPasswd true, the caller's own object has its Password replaced by the
            // encrypted Base64 form. For TryLogin to match later, the value encrypted here must be
            // the digest of "loginName:password". A password already encrypted should be passed
            // with encPasswd false, because TryLogin decrypts only once.
            if (encPasswd)
            {
                string o_password = user.Password;
                user.Password = EncryptUtil.EncryptStringToBase64(o_password, Encoding.UTF8.GetBytes("ENCRYPTION_KEY_PLACEHOLDER"));
            }
            var dao = GetDao();
            // InsertOrUpdate chooses insert or update by the entity's key.
            dao.InsertOrUpdate(user);
        }

        /// <summary>
        /// Tenant.uuidをキーにして、Tenantインスタンスを取得します。<br/>
        /// デフォルト(TenantUuidがNULL or ""のとき)はNULLを返却します。
        /// </summary>
        /// <param name="uuid">Tenant.uuid(自分自身のTenantのuuid)</param>
        /// <returns></returns>
        public Tenant GetTenantByUuid(string uuid) 
        {
            // A null or empty uuid returns null without querying.
            if (string.IsNullOrEmpty(uuid)) { return null; }
            var dao = this.Context.PersistenceManager.SqlHelper.GetTenantDao();
            return dao.GetByUuid(uuid);
        }

        /// <summary>
        /// 渡されたTenantのインスタンスと同一キーを持つDBの永続データがなければ挿入し、あれば更新し、IDを設定した自身のインスタンスを返却します。<br/>
        /// </summary>
        /// <param name="currentTenant">挿入もしくは更新するTenantのインスタンス</param>
        public Tenant RegisterOrUpdateTenant(Tenant currentTenant)
        {
            var dao = this.Context.PersistenceManager.SqlHelper.GetTenantDao();
            dao.InsertOrUpdate(currentTenant);
            // Returns the same instance it was given, after the DAO call.
            return currentTenant;
        }

        /// <summary>
        /// 渡されたTenantServerSettingのインスタンスと同一キーを持つDBの永続データがなければ挿入し、あれば更新し、IDを設定した自身のインスタンスを返却します。<br/>
        /// </summary>
        /// <param name="ts">挿入もしくは更新するTenantServerSettingのインスタンス</param>
        /// <returns></returns>
        public TenantServerSetting CreateOrUpdateTenantServerSetting(TenantServerSetting ts)
        {
            var dao = this.Context.PersistenceManager.SqlHelper.GetTenantServerSettingDao();
            dao.InsertOrUpdate(ts);
            // Returns the same instance it was given, after the DAO call.
            return ts;
        }

        /// <summary>
        /// TenantidとServerIdをキーにしてTenantServerSettingインスタンスを取得します。<br/>
        /// </summary>
        /// <param name="tenantId">TenantのId</param>
        /// <param name="serverId">ServerのId</param>
        /// <param name="deep">ServerとTenantも設定するかどうか</param>
        public TenantServerSetting SelectTenantServerSetting(int tenantId,int serverId,bool deep=true)
        {
            var dao = this.Context.PersistenceManager.SqlHelper.GetTenantServerSettingDao();
            TableQuery<TenantServerSetting> query = dao.Query().Where(x => x.TenantId == tenantId && x.ServerId == serverId);
            var tss = query.FirstOrDefault();
            // A missing row or deep false returns the row as read. With deep true, Server comes
            // from ServerCacheManager and Tenant from the tenant DAO, which costs two extra
            // lookups.
            if (tss == null || !deep) { return tss; }
            tss.Server = this.Context.PersistenceManager.ServerCacheManager.GetServerById(tss.ServerId);
            tss.Tenant = Context.PersistenceManager.SqlHelper.GetTenantDao().GetByKey(tss.TenantId);
            return tss;
        }

        /// <summary>
        /// Id(PKのid)をキーにして、Userインスタンス(Tenantを結合付けているもの)を取得します。<br/>
        /// 該当するUserが存在しない場合はNULLを返却します。
        /// </summary>
        /// <param name="userId">User.Id(自分自身のUserId)</param>
        /// <returns></returns>
        public User GetUserWithTenantById(int userId)
        {
            var dao = GetDao();
            var user = dao.GetByKey(userId);
            if (user == null) { return null; }
            // A user without a TenantId is returned with Tenant left unset.
            if (user.TenantId == null) { return user; }
            user.Tenant = Context.PersistenceManager.SqlHelper.GetTenantDao().GetByKey(user.TenantId.Value);
            return user;
        }


        /// <summary>
        /// DBに永続化されたユーザキャッシュのクリーンアップを行います。
        /// 本実装では何も行いません。
        /// </summary>
        public void CleanupUserCache()
        {
        }

    }
}
