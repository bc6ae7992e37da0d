/*
 * Maps one row of tenant_server_settings, which holds per-tenant, per-server settings. These cover
 * offline authentication, the notification icon, menu items and settings-screen items. Each row is
 * linked to both a tenant and a server, by integer IDs and by UUID strings. The raw values are
 * nullable integers. The IsMenuControl and IsSettingControl properties read them inverted through
 * IsInverseFlagTrue, so a null or 0 column reads as true and any other number as false. The
 * offline and notification flags go through NumberUtil.IsFlagTrue instead. CalculateExpiredAt
 * turns the offline validity period, taken as seconds, into an absolute expiry time.
 */
using System;

using SQLite;

using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Util;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Entity
{
    /// <summary>
    /// テナント・サーバー別設定情報を保存するテーブルのレコードに対応するクラス
    /// </summary>
    [Table(TABLENAME)]
    public class TenantServerSetting : AbsBspfEntity
    {
        /// <summary>
        /// テーブル名
        /// </summary>
        public const string TABLENAME = "tenant_server_settings";

        #region プロパティ
        /// <summary>
        /// オフライン認証継続可能フラグ
        /// </summary>
        public Int32? OfflineAuthenticationFlag
        {
            get;
            set;
        }
        /// <summary>
        /// オフライン認証継続可能フラグ
        /// </summary>
        [Ignore]
        public bool IsOfflineAuthenticationEnabled
        {
            // Not inverted, unlike the menu and setting switches below. It returns whatever
            // NumberUtil.IsFlagTrue reports for the stored nullable value.
            get { return Com.Velvitia.Lib.Common.Util.NumberUtil.IsFlagTrue(this.OfflineAuthenticationFlag);  }
        }

        /// <summary>
        /// オフライン認証が可能な有効期間
        /// </summary>
        public Int32? OfflineAuthenticationValidPeriod
        {
            // Read by CalculateExpiredAt as a number of seconds; null counts as zero there.
            get;
            set;
        }

        /// <summary>
        /// お知らせアイコン表示フラグ
        /// </summary>
        public Int32? NotificationIconDisplayFlag
        {
            get;
            set;
        }

        /// <summary>
        /// お知らせアイコン表示フラグ
        /// </summary>
        [Ignore]
        public bool IsNotificationIconDisplayEnabled
        {
            // Same non-inverted reading as IsOfflineAuthenticationEnabled, applied to
            // NotificationIconDisplayFlag.
            get { return Com.Velvitia.Lib.Common.Util.NumberUtil.IsFlagTrue(this.NotificationIconDisplayFlag);  }
        }

        /// <summary>
        /// お知らせアイコン表示する日数
        /// </summary>
        public Int32? NotificationIconDisplayPeriod
        {
            get;
            set;
        }

        /// <summary>
        /// ユーザー名表示ON OFF制御
        /// </summary>
        public Int32? MenuControlLoginUsername
        {
            get;
            set;
        }
        /// <summary>
        /// コンテンツ検索表示ON OFF制御
        /// </summary>
        public Int32? MenuControlContentSearch
        {
            get;
            set;
        }
        /// <summary>
        /// ダウンロード済コンテンツ表示ON OFF制御
        /// </summary>
        public Int32? MenuControlAlreadyDownloadedContents
        {
            get;
            set;
        }
        /// <summary>
        /// ダウンロード履歴表示ON OFF制御
        /// </summary>
        public Int32? MenuControlDownloadHistory
        {
            get;
            set;
        }
        /// <summary>
        /// アプリ終了ON OFF制御
        /// </summary>
        public Int32? MenuControlEnd
        {
            get;
            set;
        }

        /// <summary>
        /// 設定で表示項目のON/OFF（バージョン）
        /// </summary>
        public Int32? SettingControlVersion
        {
            get;
            set;
        }
        /// <summary>
        /// 設定で表示項目のON/OFF（資産管理番号）
        /// </summary>
        public Int32? SettingControlAssetManagementNumber
        {
            get;
            set;
        }
        /// <summary>
        /// 設定で表示項目のON/OFF（サイト一括ダウンロード）
        /// </summary>
        public Int32? SettingControlSiteCollectivelyDownload
        {
            get;
            set;
        }
        #endregion

        #region メッソッド
        /// <summary>
        /// ユーザー名表示ON OFF制御
        /// </summary>
        [Ignore]
        public bool IsMenuControlLoginUsername
        {
            // True when the column is null or 0, and false for any other value such as 1. The same
            // rule holds for every IsMenuControl and IsSettingControl property below.
            get { return MenuControlLoginUsername == null || IsInverseFlagTrue(MenuControlLoginUsername); }
        }
        /// <summary>
        /// コンテンツ検索表示ON OFF制御
        /// </summary>
        [Ignore]
        public bool IsMenuControlContentSearch
        {
            get { return MenuControlContentSearch == null || IsInverseFlagTrue(MenuControlContentSearch); }
        }
        /// <summary>
        /// ダウンロード済コンテンツ表示ON OFF制御
        /// </summary>
        [Ignore]
        public bool IsMenuControlAlreadyDownloadedContents
        {
            get { return MenuControlAlreadyDownloadedContents == null || IsInverseFlagTrue(MenuControlAlreadyDownloadedContents); }
        }
        /// <summary>
        /// ダウンロード履歴表示ON OFF制御
        /// </summary>
        [Ignore]
        public bool IsMenuControlDownloadHistory
        {
            get { return MenuControlDownloadHistory == null || IsInverseFlagTrue(MenuControlDownloadHistory); }
        }
        /// <summary>
        /// アプリ終了ON OFF制御
        /// </summary>
        [Ignore]
        public bool IsMenuControlEnd
        {
            get { return MenuControlEnd == null || IsInverseFlagTrue(MenuControlEnd); }
        }

        /// <summary>
        /// 設定で表示項目のON/OFF（バージョン）
        /// </summary>
        [Ignore]
        public bool IsSettingControlVersion
        {
            get { return SettingControlVersion == null || IsInverseFlagTrue(SettingControlVersion); }
        }
        /// <summary>
        /// 設定で表示項目のON/OFF（資産管理番号）
        /// </summary>
        [Ignore]
        public bool IsSettingControlAssetManagementNumber
        {
            get { return SettingControlAssetManagementNumber == null || IsInverseFlagTrue(SettingControlAssetManagementNumber); }
        }
        /// <summary>
        /// 設定で表示項目のON/OFF（サイト一括ダウンロード）
        /// </summary>
        [Ignore]
        public bool IsSettingControlSiteCollectivelyDownload
        {
            get { return SettingControlSiteCollectivelyDownload == null || IsInverseFlagTrue(SettingControlSiteCollectivelyDownload); }
        }
        #endregion

        #region プロパティ
        /// <summary>
        /// テナントUUID
        /// </summary>
        public string TenantUuid
        {
            get;
            set;
        }
        /// <summary>
        /// サーバーUUID
        /// </summary>
        public string ServerUuid
        {
            get;
            set;
        }

        /// <summary>
        /// テナントに対する外部キー
        /// </summary>
        public int TenantId
        {
            get;
            set;
        }
        /// <summary>
        /// サーバーに対する外部キー
        /// </summary>
        public int ServerId
        {
            get;
            set;
        }

        /// <summary>
        /// テナント
        /// </summary>
        [Ignore]
        public Tenant Tenant
        {
            get;
            set;
        }
        /// <summary>
        /// サーバー
        /// </summary>
        [Ignore]
        public Server Server
        {
            get;
            set;
        }

        #endregion

        #region ユーティリティメソッド
        /// <summary>
        /// オフライン期限切れの日時を計算する
        /// </summary>
        /// <param name="now">現在日時</param>
        /// <returns>オフライン期限切れの日時</returns>
        public DateTime CalculateExpiredAt(DateTime? now = null)
        {
            // With no argument the local clock is used. Passing a time gives a result that depends
            // only on the arguments and the stored period.
            if (!now.HasValue)
            {
                now = DateTime.Now;
            }
            // A null period counts as zero, in which case the result is simply now. The value is
            // taken as seconds, so 3600 gives now plus one hour, and a negative value gives a time
            // in the past.
            var seconds = (this.OfflineAuthenticationValidPeriod == null ? 0 : this.OfflineAuthenticationValidPeriod.Value);
            // Adding the span throws ArgumentOutOfRangeException if the result would pass
            // DateTime.MaxValue.
            return now.Value + new TimeSpan(0, 0, 0, seconds);
        }

        /// <summary>
        /// 設定値の反転。
        /// </summary>
        /// <param name="i">対象値</param>
        /// <returns>反転後の値</returns>
        public static bool IsInverseFlagTrue(Int32? i)
        {
            // Maps null and 0 to true, and every other value, positive or negative, to false.
            return (i == null || i.Value == 0);
        }
        #endregion
    }
}
