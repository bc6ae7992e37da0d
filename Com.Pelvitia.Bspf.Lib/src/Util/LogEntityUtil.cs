/*
 * Fills log entities with context data and records operation logs. ApplyContextInfoTo copies the
 * version, device code, user, tenant, network state, timestamp and server details from an
 * IBspfContext onto an AbsLogEntity, and a login or server passed in takes the place of the
 * context's own. InsertOperationLogFromContent builds an OperationLog through it, adds the
 * content's details and operation type, and registers it through the context's persistence
 * manager.
 */
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity.Log;
using System;

namespace Com.Pelvitia.Bspf.Lib.Util
{
    /// <summary>
    /// ログ記録用のエンティティ(AbsLogEntity)関連のUtilクラス
    /// </summary>
    public static class LogEntityUtil
    {
        /// <summary>
        /// AbsLogEntityにコンテキストの情報を設定
        /// </summary>
        /// <param name="log">AbsLogEntity</param>
        /// <param name="context">IBspfContext</param>
        /// <param name="l">LoginUserDto</param>
        /// <param name="server">Server</param>
        public static void ApplyContextInfoTo(AbsLogEntity log, IBspfContext context, LoginUserDto l = null, Server server = null)
        {
            // パラメータチェック
            if(log == null || context == null)
            {
                // A missing log or context makes this call a silent no-op, whereas
                // InsertOperationLogFromContent throws for the same missing inputs.
                return;
            }

            // アプリ情報を設定
            log.ApplicationVersion = SystemUtil.DisplayVersion;

            // スレート情報を設定
            log.DeviceCode = context.Settings.DeviceCode;

            // ログレベルを設定
            log.LogLevelAsLogLevel = LogLevel.Info;

            // ユーザ情報を設定
            log.UserId = context.LoginInfo.UserId;
            // The explicit login l takes priority for the user fields, but UserId above is always
            // taken from context.LoginInfo, even when l is given.
            User user = l == null ? context.LoginInfo.User : l.User;
            if(user != null)
            {
                log.GroupId = user.GroupId != null ? user.GroupId.Value.ToString() : null;
                log.GroupCode = user.GroupCode;
                log.GroupName = user.GroupName;
                log.RoleId = user.RoleId != null ? user.RoleId.Value.ToString() : null;
                log.RoleCode = user.RoleCode;
                log.RoleName = user.RoleName;
                log.LoginName = user.LoginName;
                log.Tenant = user.Tenant;
                // A null TenantId is stored as -1. When a Tenant object is attached, its Id
                // replaces this value a few lines below.
                log.TenantId = user.TenantId == null ? -1 : user.TenantId.Value;
                log.UserIdInCms = User.GetIdInCmsFromUuid(user.UserUuid);
                if(user.Tenant != null)
                {
                    log.TenantIdInCms = Tenant.GetIdInCmsFromUuid(user.Tenant.TenantUuid);
                    log.TenantName = user.Tenant.Name;
                    log.TenantCode = user.Tenant.Code;
                    log.TenantId = user.Tenant.Id; // override
                }
            }

            // オフラインチェック
            log.NetworkingAsNetworkStatus = context.IsOnline ?
                NetworkStatus.Online :
                NetworkStatus.Offline;

            // ログ日時を設定
            log.LogTimestamp = JsonUtil.CreateDateStringValue(System.TimeZone.CurrentTimeZone.ToUniversalTime(DateTime.Now));

            // serverが指定されていない場合は、コンテキストから取得
            if(server == null)
            {
                server = context.Server;
            }

            // 接続情報
            if(server != null)
            {
                log.ServerId = server.Id;
                log.ServerName = server.Name;
                log.Server = server;
                log.ServerIdInCms = Server.GetIdInCmsFromUuid(server.ServerUuid);
                log.ServerUrl = server.Origin;
            }

            // 同期ステータスの値が未設定ならば
            // 未同期として記録
            if(string.IsNullOrEmpty(log.SynchState))
            {
                log.SynchStateAsProcessState = ProcessState.NotStarted;
            }
        }

        /// <summary>
        /// コンテンツ情報からOperationLogを記録する
        /// </summary>
        /// <param name="c"></param>
        /// <param name="context"></param>
        /// <param name="ut"></param>
        /// <param name="l"></param>
        /// <param name="s"></param>
        /// <returns></returns>
        public static OperationLog InsertOperationLogFromContent(Content c, IBspfContext context, UserOperationType ut = null, LoginUserDto l = null, Server s = null)
        {
            // パラメータ
            if(c == null)
            {
                // Content and context are both required here, because the log needs a subject and
                // the context supplies the persistence manager used to register it.
                throw new ArgumentException("Content is required.");
            }
            if(context == null)
            {
                throw new ArgumentException("Context is required.");
            }
            if(ut == null)
            {
                // Without an explicit operation type, the log records
                // UserOperationType.ContentShow.
                ut = UserOperationType.ContentShow;
            }

            // コンテンツからのログ出力
            var log = new OperationLog();
            // The context fields are applied before ApplyContentInfo, so a field set by both ends
            // up with the content's value.
            LogEntityUtil.ApplyContextInfoTo(log, context, l: l, server: s);
            log.ApplyContentInfo(c);
            log.OperationCodeAsUserOperationType = ut;
            // The log is registered before it is returned, so callers receive an entity that is
            // already persisted.
            context.PersistenceManager.OperationLogManager.Register(log);
            return log;
        }
    }
}
