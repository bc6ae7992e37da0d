using SQLite;

using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Util;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Entity.Storage
{
    /// <summary>
    /// localstorage情報を保存するテーブルのレコードに対応するクラス
    /// </summary>
    [Table(TABLENAME)]
    public class LocalStorage : AbsBspfEntity
    {
        /// <summary>
        /// テーブル名
        /// </summary>
        public const string TABLENAME = "local_storages";

        /// <summary>
        /// フィールド名: UserId 
        /// </summary>
        public const string FIELD_USER_ID = "UserId";

        /// <summary>
        /// ユーザーに対する外部キー
        /// </summary>
        [Indexed]
        public int UserId
        {
            // UserId and Key have separate, non-unique indexes. The table itself does not prevent
            // two rows with the same user and key, so callers must look up before inserting.
            get;
            set;
        }
        /// <summary>
        /// キー
        /// </summary>
        [Indexed]
        public string Key
        {
            get;
            set;
        }

        /// <summary>
        /// 値
        /// </summary>
        public string Value
        {
            get;
            set;
        }

        /// <summary>
        /// 暗号化済みフラグ
        /// </summary>
        public bool Encrypted
        {
            // Tells readers whether Value has to be decrypted before use. Writers must keep it in
            // step with Value.
            get;
            set;
        }
    }
}
