/*
 * Maps one row of the tenants table. Each row holds a tenant's UUID, display name and code, an SSO
 * permission flag, a context switch type and the IdP URL, realm and auth-method settings. The
 * context switch type and the two IdP auth-method types are stored as code strings and exposed
 * through CDef CodeOf lookups. Their setters are null-safe and store null for a null value. Static
 * helpers turn a CMS ID into a tenant UUID by adding t-, and turn it back by stripping two
 * characters.
 */
using System;

using SQLite;

using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Util;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Entity
{
    /// <summary>
    /// テナント情報を保存するテーブルのレコードに対応するクラス
    /// </summary>
    [Table(TABLENAME)]
    public class Tenant : AbsBspfEntity
    {
        /// <summary>
        /// テーブル名
        /// </summary>
        public const string TABLENAME = "tenants";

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
        /// テナント名 (表示用)
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// テナントコード
        /// </summary>
        public string Code
        {
            get;
            set;
        }

        /// <summary>
        /// SSO認証許可フラグ
        /// </summary>
        public Int32 AutoLoginFlag
        {
            get;
            set;
        }

        /// <summary>
        /// SSO認証を認めるかどうか。
        /// なお、このプロパティが提供される時点で、サーバーアドレスはテナントごとには持っていないが、
        /// この値が「SSO認証を認める」ようになっている際はサーバーアドレスを送信してくるようになっている。
        /// サーバーアドレスの保持もテナント仕様が追加されたあたりから逐次対応することになるかもしれない。
        /// </summary>
        public bool IsPermitAutoLogin
        {
            get 
            {
                // Any non-zero flag permits SSO, so 1 and -1 both give true and only 0 gives
                // false.
                return !(this.AutoLoginFlag == 0);
            }
        }

        /// <summary>
        /// コンテキスト切り替え方式の種別
        /// </summary>
        public string ContextSwitchType
        {
            get;
            set;
        }

        /// <summary>
        /// コンテキスト切り替え方式の種別
        /// </summary>
        [Ignore]
        public ContextSwitchType ContextSwitchTypeAsContextSwitchType
        {
            // Each read maps the stored string through CodeOf, and assigning null clears the
            // column. The two IdP auth-type properties below follow the same pattern.
            get { return Com.Pelvitia.Bspf.Lib.Persistence.CDef.ContextSwitchType.CodeOf(ContextSwitchType); }
            set { ContextSwitchType = value == null ? null : value.Code; }
        }

        /// <summary>
        /// IdP URL
        /// </summary>
        public string IdpUrl
        {
            get;
            set;
        }

        /// <summary>
        /// IdP RealmのCode
        /// </summary>
        public string IdpRealmCode
        {
            get;
            set;
        }

        /// <summary>
        /// 「NFC認証のみ」の時の認証方法
        /// </summary>
        public string IdpNfcAuthType
        {
            get;
            set;
        }

        /// <summary>
        /// 「NFC認証のみ」の時の認証方法
        /// </summary>
        [Ignore]
        public NfcAuthType IdpNfcAuthTypeAsNfcAuthType
        {
            get { return Com.Pelvitia.Bspf.Lib.Persistence.CDef.NfcAuthType.CodeOf(IdpNfcAuthType); }
            set { IdpNfcAuthType = value == null ? null : value.Code; }
        }

        /// <summary>
        /// 「NFC認証不可 & 端末認証のみ」の時の認証方法
        /// </summary>
        public string IdpDeviceAuthType
        {
            get;
            set;
        }

        /// <summary>
        /// 「NFC認証不可 & 端末認証のみ」の時の認証方法
        /// </summary>
        [Ignore]
        public DeviceAuthType IdpDeviceAuthTypeAsDeviceAuthType
        {
            get { return Com.Pelvitia.Bspf.Lib.Persistence.CDef.DeviceAuthType.CodeOf(IdpDeviceAuthType); }
            set { IdpDeviceAuthType = (value == null ? null : value.Code); }
        }

        #endregion

        #region ユーティリティメソッド
        /// <summary>
        /// CMS内のIDからテナントUUIDを作る
        /// </summary>
        /// <param name="idInCms">CMS中のID</param>
        /// <returns>生成されたUUID</returns>
        public static string GetUuidFromIdInCms(string idInCms)
        {
            // For example, 7 becomes t-7; a null argument yields just t-.
            return "t-" + idInCms;
        }

        /// <summary>
        /// テナント UUIDからCMS内のIDを生成する
        /// </summary>
        /// <param name="uuid">UUID</param>
        /// <returns>CMS中の ID</returns>
        public static string GetIdInCmsFromUuid(string uuid)
        {
            // Strings under three characters have no ID part and give null. Longer strings lose
            // their first two characters whatever those are, so t-7 gives 7.
            if (string.IsNullOrEmpty(uuid) || uuid.Length < 3)
            {
                return null;
            }
            else
            {
                return uuid.Substring(2);
            }
        }
        #endregion
    }
}
