/*
 * Base class for log records. It stores which server, user and tenant a log belongs to, the
 * server-side identifiers and names, the message, and string codes for network state, log level
 * and sync state. Properties marked Ignore are not columns, and only DataMember properties are
 * serialized. As a result, stored keys such as ServerId, UserId, TenantId, LogLevel and SynchState
 * stay local, while computed members such as locale, timezone, is_online, os and log_level exist
 * only in serialized output. Each code string has an Ignore wrapper that maps it to its typed
 * value through CodeOf.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Util;
using SQLite;
using System.Globalization;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Entity
{
    /// <summary>
    /// 永続化エンティティの親クラス。
    /// </summary>
    [Serializable, DataContract]
    [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
    public abstract class AbsLogEntity : AbsBspfEntity
    {
        /// <summary>
        /// Column names that match the property names, for queries that filter logs by user, server
        /// or sync state.
        /// </summary>
        public const string FIELD_USER_ID = "UserId";
        public const string FIELD_SERVER_ID = "ServerId";
        public const string FIELD_SYNCH_STATE = "SynchState";

        /// <summary>
        /// 接続サーバー ID
        /// </summary>
        [Indexed]
        public int ServerId { get; set; }

        /// <summary>
        /// 接続先サーバー情報
        /// </summary>
        [Ignore]
        public Server Server { get; set; }

        /// <summary>
        /// 接続ユーザー ID
        /// </summary>
        [Indexed]
        public int UserId { get; set; }

        /// <summary>
        /// 接続ユーザー情報
        /// </summary>
        [Ignore]
        public User User { get; set; }

        /// <summary>
        /// サーバー側のユーザー ID
        /// </summary>
        [DataMember(Name = "user_id")]
        public string UserIdInCms { get; set; }

        /// <summary>
        /// Stored tenant key with no DataMember, so it is not serialized; the server-side tenant Id
        /// goes out as tenant_id instead.
        /// </summary>
        public int TenantId { get; set; }

        /// <summary>
        /// テナント情報
        /// </summary>
        [Ignore]
        public Tenant Tenant { get; set; }

        /// <summary>
        /// テナント名
        /// </summary>
        [DataMember(Name = "tenant_name")]
        public string TenantName { get; set; }

        /// <summary>
        /// サーバー側のテナント ID
        /// </summary>
        [DataMember(Name = "tenant_id")]
        public string TenantIdInCms { get; set; }

        /// <summary>
        /// 社コード (テナントコード)
        /// </summary>
        [DataMember(Name = "tenant_code")]
        public string TenantCode { get; set; }

        /// <summary>
        /// 権限ロール ID
        /// </summary>
        [DataMember(Name = "role_id")]
        public string RoleId { get; set; }

        /// <summary>
        /// 権限ロールコード
        /// </summary>
        [DataMember(Name = "role_code")]
        public string RoleCode { get; set; }

        /// <summary>
        /// 権限ロール名
        /// </summary>
        [DataMember(Name = "role_name")]
        public string RoleName { get; set; }

        /// <summary>
        /// グループ ID
        /// </summary>
        [DataMember(Name = "group_id")]
        public string GroupId { get; set; }

        /// <summary>
        /// グループコード
        /// </summary>
        [DataMember(Name = "group_code")]
        public string GroupCode { get; set; }

        /// <summary>
        /// グループ名
        /// </summary>
        [DataMember(Name = "group_name")]
        public string GroupName { get; set; }

        /// <summary>
        /// アクセス先ポータル名
        /// </summary>
        [DataMember(Name = "portal_name")]
        public string ServerName { get; set; }

        /// <summary>
        /// アクセス先ポータル ID
        /// </summary>
        [DataMember(Name = "portal_id")]
        public string ServerIdInCms { get; set; }

        /// <summary>
        /// アクセス先ポータル URL (ベースパス名)
        /// </summary>
        [DataMember(Name = "portal_url")]
        public string ServerUrl { get; set; }

        /// <summary>
        /// サーバー側のログイン名
        /// </summary>
        [DataMember(Name = "user_login")]
        public string LoginName { get; set; }

        /// <summary>
        /// Not stored; it is read from CurrentCulture each time it is serialized, so it reflects
        /// the culture at send time, e.g. "ja-JP". The empty private setter gives
        /// DataContractSerializer the set accessor it requires and discards incoming values.
        /// </summary>
        [Ignore, DataMember(Name = "locale")]
        public string LocaleName
        {
            get
            {
                CultureInfo currentCultureInfo = CultureInfo.CurrentCulture;
                return currentCultureInfo.Name;
            }
            private set { }
        }

        [Ignore, DataMember(Name = "timezone")]
        public string TimeZoneName
        {
            get
            {
                var currentTimeZone = TimeZoneInfo.Local.BaseUtcOffset;
                // BaseUtcOffset ignores daylight saving, and only its whole hours are used. +9h
                // gives "+09" + "00" = "+0900", -5h gives "-0500", and zero hits the third format
                // section and gives "+0000".
                return currentTimeZone.Hours.ToString("+00;-00;+00") + "00";
            }
            private set { }
        }

        /// <summary>
        /// アプリケーション側によるログの記録日時
        /// </summary>
        [DataMember(Name = "logged_at")]
        public string LogTimestamp { get; set; }

        /// <summary>
        /// ログ本文
        /// </summary>
        [DataMember(Name = "message")]
        public string LogMessage { get; set; }

        /// <summary>
        /// 端末コード
        /// </summary>
        [DataMember(Name = "terminal_code")]
        public string DeviceCode { get; set; }

        /// <summary>
        /// 通信状態
        /// </summary>
        [DataMember(Name = "networking")]
        public string Networking { get; set; }

        /// <summary>
        /// Typed view of Networking; the setter stores the code, and null clears the column to
        /// null.
        /// </summary>
        [Ignore]
        public NetworkStatus NetworkingAsNetworkStatus
        {
            get { return NetworkStatus.CodeOf(Networking); }
            set { Networking = value?.Code; }
        }

        [DataMember(Name = "is_online")]
        public bool IsOnline
        {
            // True only when Networking maps to NetworkStatus.Online; it is computed on each read,
            // so it always follows the current Networking value.
            get { return NetworkingAsNetworkStatus == NetworkStatus.Online; }
            private set { }
        }

        /// <summary>
        /// 端末の情報
        /// </summary>
        [DataMember(Name = "os")]
        public string OperationgSystem
        {
            // Constant and not stored; it always reports "Windows".
            get { return "Windows"; }
            private set { }
        }

        [DataMember(Name = "app_version")]
        public string ApplicationVersion { get; set; }

        /// <summary>
        /// ログレベル
        /// </summary>
        public string LogLevel { get; set; }

        /// <summary>
        /// Inside this class LogLevel names the string property, so the type is reached through its
        /// full namespace.
        /// </summary>
        [Ignore]
        public LogLevel LogLevelAsLogLevel
        {
            get { return Com.Pelvitia.Bspf.Lib.Persistence.CDef.LogLevel.CodeOf(LogLevel); }
            set { LogLevel = value?.Code; }
        }

        /// <summary>
        /// Serialized as log_level in place of the raw code; it is null when LogLevelAsLogLevel is
        /// null.
        /// </summary>
        [Ignore, DataMember(Name = "log_level")]
        public string LogLevelAlias
        {
            get
            {
                var enumItem = LogLevelAsLogLevel;
                return enumItem?.Alias;
            }
            private set { }
        }

        /// <summary>
        /// 同期状態
        /// </summary>
        public string SynchState { get; set; }

        /// <summary>
        /// Typed view of SynchState, not serialized; setting null clears the code.
        /// </summary>
        [Ignore]
        public ProcessState SynchStateAsProcessState
        {
            get { return ProcessState.CodeOf(SynchState); }
            set { SynchState = value?.Code; }
        }
    }
}
