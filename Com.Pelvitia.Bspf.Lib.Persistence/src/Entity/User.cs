/*
 * Maps one row of the users table through SQLite attributes. Tenant is marked Ignore, so only
 * TenantId is stored for it. Besides the stored fields, the entity checks whether a given time
 * falls within its validity period and converts between an idInCms value and its uuid form. It
 * also hashes text into a lowercase SHA-256 hex digest.
 */
using System;
using System.Security.Cryptography;
using System.Text;

using SQLite;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Entity
{
    /// <summary>
    /// ユーザーの情報を保存するテーブルのレコードに対応するクラス
    /// </summary>
    [Table(TABLENAME)]
    public class User : AbsBspfEntity
    {
        /// <summary>
        /// テーブル名
        /// </summary>
        public const string TABLENAME = "users";

        #region プロパティ
        /// <summary>
        /// ログインID
        /// </summary>
        public string LoginName { get; set; }

        /// <summary>
        /// パスワード（暗号化された認証情報）
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// ユーザー名
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// ユーザー名（カナ）
        /// </summary>
        public string NameKana { get; set; }

        /// <summary>
        /// メールアドレス
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// 状態
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// ユーザーUUID
        /// </summary>
        public string UserUuid { get; set; }

        /// <summary>
        /// ユーザー属性（JSON）
        /// </summary>
        public string AttributesJson { get; set; }

        /// <summary>
        /// ロール
        /// </summary>
        public int? RoleId { get; set; }
        /// <summary>
        /// The role name and code are stored in the row next to RoleId.
        /// </summary>
        public string RoleName { get; set; }
        public string RoleCode { get; set; }

        /// <summary>
        /// グループ
        /// </summary>
        public int? GroupId { get; set; }
        /// <summary>
        /// The group name and code are stored in the row next to GroupId.
        /// </summary>
        public string GroupName { get; set; }
        public string GroupCode { get; set; }

        /// <summary>
        /// テナントID
        /// </summary>
        public int? TenantId { get; set; }

        /// <summary>
        /// テナント
        /// </summary>
        [Ignore]
        public Tenant Tenant { get; set; }

        /// <summary>
        /// 有効期間
        /// </summary>
        public DateTime? ValidPeriodStartAt { get; set; }
        public DateTime? ValidPeriodEndAt { get; set; }

        /// <summary>
        /// 最終ログイン日時（オンライン・オフライン）
        /// </summary>
        public DateTime? LastLoginOnlineAt { get; set; }
        public DateTime? LastLoginOfflineAt { get; set; }
        #endregion

        /// <summary>
        /// 指定日時が有効期間内かどうか（未設定の端は制限なし）
        /// </summary>
        public bool IsAvailable(DateTime now)
        {
            // Both bounds are inclusive and a null bound is open. With both bounds set, a time
            // equal to either bound is available, and with neither set every time is.
            return (ValidPeriodStartAt == null || ValidPeriodStartAt <= now)
                && (ValidPeriodEndAt == null || now <= ValidPeriodEndAt);
        }

        #region ユーティリティメソッド
        public static string GetUuidFromIdInCms(string idInCms)
        {
            // The prefix "u-" is added to the id unchanged, so "42" becomes "u-42" and null
            // becomes "u-".
            return "u-" + idInCms;
        }

        public static string GetIdInCmsFromUuid(string uuid)
        {
            // The conversion back from a uuid is done by EntityUtil.GetIdInCms.
            return Util.EntityUtil.GetIdInCms(uuid);
        }

        /// <summary>
        /// 認証情報のダイジェスト（SHA-256 の16進小文字）
        /// </summary>
        public static string GetDigest(string text)
        {
            using (var sha = SHA256.Create())
            {
                var sb = new StringBuilder();
                // The text is UTF-8 encoded before hashing, and null hashes the same as the empty
                // string.
                foreach (var b in sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")))
                {
                    // Each byte becomes two lowercase hex digits, so a byte of 10 gives "0a" and
                    // the 32-byte hash becomes 64 characters.
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
        #endregion
    }
}
