/*
 * Base class for persisted entities. It supplies the auto-increment Id primary key, the created
 * and updated timestamps that every table shares, and default publication bounds.
 * PrepareForInserting stamps both timestamps by calling the virtual PrepareForUpdating, so a
 * subclass override of the update step also runs on insert. GetInScopeSql turns a list of entities
 * into a comma-separated Id list for an SQL IN clause.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SQLite;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Entity
{
    /// <summary>
    /// 永続化エンティティの親クラス。
    /// </summary>
    [Serializable, DataContract()]
    public abstract class AbsBspfEntity
    {
        #region SQLite カラム名
        /// <summary>
        /// Column name of the Id property, kept as a constant for building SQL by hand.
        /// </summary>
        public const string FIELD_ID = "Id";
        #endregion

        #region 日付範囲
        /// <summary>
        /// 公開期間開始日として、標準で利用する日付
        /// </summary>
        public static readonly DateTime DATE_BEGIN = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc).ToLocalTime();

        /// <summary>
        /// 公開期間終了日として、標準で利用する日付
        /// </summary>
        public static readonly DateTime DATE_END = new DateTime(9999, 12, 30, 23, 59, 59, DateTimeKind.Utc).ToLocalTime();
        #endregion

        #region その他定数

        /// <summary>
        /// Marker Id value; IsIdValid treats it, like 0, as not valid.
        /// </summary>
        public const int ID_INVALID = -1;

        #endregion

        /// <summary>
        /// ID
        /// </summary>
        [PrimaryKey, AutoIncrement, DataMember(Name = "id")]
        public int Id { get; set; }

        /// <summary>
        /// 作成日時
        /// </summary>
        [DataMember(Name = "createdAt")]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// 更新日時
        /// </summary>
        [DataMember(Name = "updatedAt")]
        public DateTime UpdatedAt { get; set; }

        /// <summary>
        /// ある 表エンティティが保持するキー項目となる値が妥当なものか
        /// </summary>
        /// <remarks>
        /// 通常は、キー項目は Id なので、それが何らかの値を保持しているかを調べる。
        /// Id の値が 0 以下の場合は妥当でない値とみなす。
        /// </remarks>
        [Ignore()]
        virtual public bool IsIdValid
        {
            get
            {
                // SQLite AutoIncrement keys start at 1, so 0 and negatives count as not valid; 0
                // is the int default of an unsaved entity, and ID_INVALID is a negative. The
                // property is virtual so entities keyed some other way can override it.
                return Id > 0;
            }
        }

        #region public structure

        /// <summary>
        /// エンティティリストの中から ID のみを絞り込んで、IN 句用の ID リスト文字列用の断片を得る
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <returns></returns>
        public static string GetInScopeSql<T>(ICollection<T> list) where T : AbsBspfEntity
        {
            // Null or empty input yields "-1" rather than an empty string, so "IN (-1)" stays
            // valid SQL; because valid Ids are above 0, it selects no row.
            if (null == list || 0 >= list.Count)
            {
                return (-1).ToString();
            }

            StringBuilder idListString = new StringBuilder();
            foreach (T entity in list)
            {
                // A comma goes before every Id but the first, so Ids 3, 7 and 12 give "3,7,12".
                // Duplicate Ids are kept as they are.
                if (idListString.Length > 0)
                {
                    idListString.Append("," + entity.Id);
                }
                else
                {
                    idListString.Append(entity.Id);
                }
            }

            if (idListString.Length <= 0)
            {
                return (-1).ToString();
            }

            return idListString.ToString();
        }
        #endregion

        #region public method

        /// <summary>
        /// データベースの情報を更新する前の前処理。
        /// 必要に応じてサブクラスでオーバーライドし、前処理を追加する。
        /// </summary>
        /// <param name="now">現在時刻。テスト容易性を確保するため、項目更新時点の時刻を可変できるようにしている</param>
        public virtual void PrepareForUpdating(DateTime? now = null)
        {
            // Null falls back to DateTime.Now, which is local time, not UTC.
            now = now ?? DateTime.Now;
            UpdatedAt = now.Value;
        }

        /// <summary>
        /// 新規データをデータベースに登録する前の前処理。
        /// 必要に応じてサブクラスでオーバーライドし、前処理を追加する。
        /// </summary>
        /// <param name="now">現在時刻。テスト容易性を確保するため、項目更新時点の時刻を可変できるようにしている</param>
        public virtual void PrepareForInserting(DateTime? now = null)
        {
            now = now ?? DateTime.Now;
            // now is resolved once and passed on, so CreatedAt and UpdatedAt get the identical
            // value. The call is virtual, so subclass work such as default filling also runs on
            // insert.
            PrepareForUpdating(now);
            CreatedAt = now.Value;
        }

        /// <summary>
        /// 他の AbsBspfEntity クラスに共通フィールドのコピーを作成する
        /// </summary>
        /// <param name="dst">値のコピー先となる AbsBspfEntity</param>
        public virtual void CopyCommonPropertiesTo(AbsBspfEntity dst)
        {
            // Copies only Id and the two timestamps; dst must not be null. Copying Id makes dst
            // share this entity's key.
            dst.CreatedAt = CreatedAt;
            dst.Id = Id;
            dst.UpdatedAt = UpdatedAt;
        }
        #endregion
    }
}
