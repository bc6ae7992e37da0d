using SQLite;

using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Util;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Entity
{
    /// <summary>
    /// コンテンツに関連付けられているタグを保存するテーブルのレコードに対応するクラス
    /// </summary>
    [Table(TABLENAME)]
    public class ContentTagRelation : AbsBspfEntity
    {
        /// <summary>
        /// テーブル名
        /// </summary>
        public const string TABLENAME = "content_tag_relations";

        /// <summary>
        /// フィールド名: ContentId
        /// </summary>
        public const string FIELD_CONTENT_ID = "ContentId";

        /// <summary>
        /// フィールド名: TagId
        /// </summary>
        public const string FIELD_TAG_ID = "TagId";


        #region プロパティ
        /// <summary>
        /// コンテンツに対する外部キー
        /// </summary>
        public int ContentId { get; set; }

        /// <summary>
        /// タグに対する外部キー
        /// </summary>
        public int TagId { get; set; }

        /// <summary>
        /// コンテンツ
        /// </summary>
        [Ignore]
        public Content Content { get; set; }

        /// <summary>
        /// タグ
        /// </summary>
        [Ignore]
        public Tag Tag { get; set; }
        #endregion
    }
}
