/*
 * Maps a row of the messages table, which declares only a title and a body. Both are plain string
 * columns that DataContract serialization emits under the names title and body.
 */
using System.Runtime.Serialization;

using SQLite;

using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Util;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Entity
{
    /// <summary>
    /// メッセージを保存するテーブルのレコードに対応するクラス
    /// </summary>
    [DataContract, Table(TABLENAME)]
    public class Messages : AbsBspfEntity
    {
        /// <summary>
        /// テーブル名
        /// </summary>
        public const string TABLENAME = "messages";

        #region プロパティ
        /// <summary>
        /// タイトル
        /// </summary>
        [DataMember(Name = "title")]
        public string Title
        {
            get;
            set;
        }

        /// <summary>
        /// 本文
        /// </summary>
        [DataMember(Name = "body")]
        public string Body
        {
            get;
            set;
        }
        #endregion
    }
}
