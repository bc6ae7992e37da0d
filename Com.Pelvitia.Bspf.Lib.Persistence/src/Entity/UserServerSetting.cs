using System;

using SQLite;

using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Util;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Entity
{
    /// <summary>
    /// ユーザー・サーバー別設定情報を保存するテーブルのレコードに対応するクラス
    /// </summary>
    [Table(TABLENAME)]
    public class UserServerSetting : AbsBspfEntity
    {
        /// <summary>
        /// テーブル名
        /// </summary>
        public const string TABLENAME = "user_server_settings";

        #region プロパティ
        /// <summary>
        /// サーバーに対する外部キー
        /// </summary>
        public int ServerId
        {
            // Together with UserId, this identifies whose settings the row holds. Server and User
            // below are not columns and are filled in by callers.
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

        /// <summary>
        /// ユーザーに対する外部キー
        /// </summary>
        public int UserId { get; set; }
        /// <summary>
        /// ユーザー
        /// </summary>
        [Ignore]
        public User User { get; set; }

        /// <summary>
        /// API Key（オフライン認証で使用）
        /// </summary>
        public String ApiKey { get; set; }

        /// <summary>
        /// API Key の有効期限
        /// </summary>
        public DateTime ApiKeyExpiredAt { get; set; }
        #endregion
    }
}
