using SQLite;

using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Util;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Entity
{
    /// <summary>
    /// タグを保存するテーブルのレコードに対応するクラス
    /// </summary>
    [Table(TABLENAME)]
    public class Tag : AbsBspfEntity
    {
        /// <summary>
        /// テーブル名
        /// </summary>
        public const string TABLENAME = "tags";

        #region プロパティ
        /// <summary>
        /// タグ名
        /// </summary>
        public string TagName
        {
            get;
            set;
        }

        /// <summary>
        /// タグ種別
        /// </summary>
        public int TagType
        {
            get;
            set;
        }

        /// <summary>
        /// ユーザーに対する外部キー (サーバーの情報から取得したタグの場合はnull)
        /// </summary>
        public int? UserId
        {
            // Null marks a tag that came from the server and is shared, rather than one a user
            // created.
            get;
            set;
        }
        /// <summary>
        /// ユーザー (サーバーの情報から取得したタグの場合はnull)
        /// </summary>
        [Ignore]
        public User User
        {
            get;
            set;
        }
        #endregion
    }
}
