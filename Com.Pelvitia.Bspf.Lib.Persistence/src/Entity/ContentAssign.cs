/*
 * Maps one row of the content_assigns table. Each row pairs a content's UUID, display name and
 * type code with the sending host and port, the last access time, and integer keys to a server and
 * a user. The type code is stored as a raw string and is turned into a CDef.ContentType object and
 * a display alias only when read. The Server and User objects are marked Ignore, so only their
 * integer keys are stored. DataContract serialization emits the content fields, host, port and an
 * ISO-formatted access time, but not the type code.
 */
using System;
using System.Runtime.Serialization;

using SQLite;

using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Util;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Entity
{
    /// <summary>
    /// コンテンツのダウンロード履歴を保存するテーブルのレコードに対応するクラス
    /// </summary>
    [Table(TABLENAME), DataContract]
    public class ContentAssign : AbsBspfEntity
    {
        /// <summary>
        /// テーブル名
        /// </summary>
        public const string TABLENAME = "content_assigns";

        #region プロパティ
        /// <summary>
        /// コンテンツUUID
        /// </summary>
        [DataMember(Name = "contentUuid")]
        public string ContentUuid { get; set; }

        /// <summary>
        /// コンテンツ名（表示用）
        /// </summary>
        [DataMember(Name = "contentName"), MaxLength(int.MaxValue)]
        public string ContentName { get; set; }

        /// <summary>
        /// コンテンツ種別(CMSから受け取ったコード値)
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// コンテンツ種別
        /// </summary>
        [Ignore]
        public Com.Pelvitia.Bspf.Lib.Persistence.CDef.ContentType ContentTypeAsContentType
        {
            // Each read looks the stored code up again through ContentType.CodeOf, so a change to
            // ContentType shows here at once. The setter reads value.Code directly, so assigning
            // null throws a NullReferenceException instead of clearing the code.
            get { return Com.Pelvitia.Bspf.Lib.Persistence.CDef.ContentType.CodeOf(ContentType); }
            set { ContentType = value.Code; }
        }

        /// <summary>
        /// コンテンツ種別 (表示用の文字列)
        /// </summary>
        [Ignore]
        public String ContentTypeAlias
        {
            get
            {
                var type = ContentTypeAsContentType;
                // Falls back to an empty string whenever the lookup yields null, for example when
                // ContentType itself is null.
                return type == null ? String.Empty : type.Alias;
            }
        }

        /// <summary>
        /// ホスト名・IPアドレス（ファイル送り側）
        /// </summary>
        [DataMember(Name = "hostName"), MaxLength(int.MaxValue)]
        public string HostName
        {
            get;
            set;
        }

        /// <summary>
        /// ポート番号（M2Mol）
        /// </summary>
        [DataMember(Name = "port")]
        public int? Port
        {
            get;
            set;
        }

        /// <summary>
        /// 最終アクセス時間
        /// </summary>
        public DateTime? LastAccessedAt { get; set; }

        /// <summary>
        /// 最終アクセス時間
        /// </summary>
        [DataMember(Name = "lastAccessedAt")]
        public String LastAccessedAtString
        {
            // Recomputed from LastAccessedAt through EntityUtil on every read. The empty private
            // setter discards any value written to it, for example during deserialization, and
            // leaves LastAccessedAt unchanged.
            get { return EntityUtil.CreateISODateTimeStringValue(LastAccessedAt); }
            private set { }
        }

        /// <summary>
        /// サーバーに対する外部キー
        /// </summary>
        public int ServerId { get; set; }

        /// <summary>
        /// サーバー
        /// </summary>
        [Ignore]
        public Server Server { get; set; }

        /// <summary>
        /// ユーザーに対する外部キー
        /// </summary>
        public int UserId { get; set; }

        /// <summary>
        /// ユーザー
        /// </summary>
        [Ignore]
        public User User { get; set; }

        #endregion
    }
}
