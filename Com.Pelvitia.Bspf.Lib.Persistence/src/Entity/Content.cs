/*
 * Local record of one content item fetched from the server, either a folder or a file, kept per
 * server and user. It holds the content UUID and parent UUID, from which the server-side Ids are
 * derived. It also holds paths, type, status and view codes with typed wrappers and display
 * aliases, a publication window, and several timestamps used for update checks. PrepareForUpdating
 * fills missing codes and dates with defaults before a save. IsUpdatableContent compares the
 * server's update time with the time recorded at download. Members marked Ignore exist only in
 * memory or in serialized output, and several are read-only flags computed from the codes.
 */
using System;
using System.Runtime.Serialization;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Util;
using Com.Velvitia.Lib.Common.Util;
using SQLite;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Entity
{
    /// <summary>
    /// コンテンツエンティティ
    /// </summary>
    [DataContract(), Table(TABLENAME)]
    public class Content : AbsBspfEntity
    {
        /// <summary>
        /// TOP ページの ID
        /// </summary>
        public const string ID_TOPPAGE = "root";

        /// <summary>
        /// 更新情報リストの ID
        /// </summary>
        public const string ID_NEW_ARRIVAL_LIST = "new_arrivals";

        /// <summary>
        /// 共通資材の ID
        /// </summary>
        public const string ID_COMMON_MATERIALS = "common_materials";
        
        /// <summary>
        /// TOP ページの UUID
        /// </summary>
        public const string UUID_TOPPAGE = "f-" + ID_TOPPAGE;

        /// <summary>
        /// 更新情報リストの UUID
        /// </summary>
        public const string UUID_NEW_ARRIVAL_LIST = "f-" + ID_NEW_ARRIVAL_LIST;

        /// <summary>
        /// 共通資材フォルダの UUID
        /// </summary>
        public const string UUID_SERVER_COMMON_RESOURCE = "f-" + ID_COMMON_MATERIALS;

        /// <summary>
        /// Json 文書データの UUID
        /// </summary>
        public const string UUID_MESSAGE_JSON = "m-json";

        /// <summary>
        /// テーブル名
        /// </summary>
        public const string TABLENAME = "contents";

        /// <summary>
        /// Column names matching the nullable ServerId and UserId properties, for hand-written
        /// queries.
        /// </summary>
        public const string FIELD_SERVER_ID = "ServerId";
        public const string FIELD_USER_ID = "UserId";

        public Content()
        {
            // LastCheckTimeOnCmsAt is a non-nullable column; it starts at DateTime.MinValue,
            // earlier than any real check time.
            LastCheckTimeOnCmsAt = DateTime.MinValue;
        }

        /// <summary>
        /// コンテンツの UUID
        /// </summary>
        [DataMember(Name = "uuid")]
        public string ContentUuid { get; set; }

        /// <summary>
        /// コンテンツの ID
        /// </summary>
        [DataMember(Name = "contentId"), Ignore]
        public string ContentId
        {
            get
            {
                // Derived from ContentUuid by EntityUtil.GetIdInCms on every read; it is not
                // stored, only serialized as contentId.
                return EntityUtil.GetIdInCms(ContentUuid);
            }
            private set { }
        }

        /// <summary>
        /// 親フォルダの UUID
        /// </summary>
        public string ContentUuidParent { get; set; }

        /// <summary>
        /// 親フォルダの ID
        /// </summary>
        [DataMember(Name = "contentIdParent"), Ignore]
        public string ContentIdParent
        {
            get
            {
                // Same derivation for the parent; serialized as contentIdParent, while the stored
                // parent UUID itself is not serialized.
                return EntityUtil.GetIdInCms(ContentUuidParent);
            }
            private set { }
        }

        /// <summary>
        /// コンテンツ名
        /// </summary>
        [DataMember(Name = "contentName"), MaxLength(int.MaxValue)]
        public string ContentName { get; set; }

        /// <summary>
        /// index として呼び出すファイル（フォルダの場合）
        /// </summary>
        [DataMember(Name = "indexPath"), MaxLength(1024)]
        public string IndexPath { get; set; }

        /// <summary>
        /// ダウンロード対象のファイルパス（フォルダ以外の場合）
        /// </summary>
        [DataMember(Name = "contentPath"), MaxLength(1024)]
        public string ContentPath { get; set; }

        /// <summary>
        /// コンテンツ種別
        /// </summary>
        [DataMember(Name = "contentType")]
        public string ContentType { get; set; }

        /// <summary>
        /// The type is reached through CDef because the string property uses its name. The setter
        /// reads value.Code directly, so it needs a non-null value.
        /// </summary>
        [Ignore]
        public ContentType ContentTypeAsContentType
        {
            get { return CDef.ContentType.CodeOf(ContentType); }
            set { ContentType = value.Code; }
        }

        [Ignore]
        public string ContentTypeAlias
        {
            get
            {
                // Empty string when the code does not map to a ContentType, whereas ViewTypeAlias
                // gives null in that case.
                return ContentTypeAsContentType?.Alias ?? string.Empty;
            }
        }

        /// <summary>
        /// コンテンツ状態
        /// </summary>
        [DataMember(Name = "contentStatus")]
        public string ContentStatus { get; set; }

        /// <summary>
        /// Read-only; change the status by assigning the ContentStatus code string.
        /// </summary>
        [Ignore]
        public ContentStatus ContentStatusAsContentStatus
        {
            get { return CDef.ContentStatus.CodeOf(ContentStatus); }
        }

        [Ignore]
        public string ContentStatusAlias
        {
            get
            {
                return ContentStatusAsContentStatus?.Alias ?? string.Empty;
            }
        }

        /// <summary>
        /// MIMEタイプ
        /// </summary>
        public string MimeType { get; set; }

        /// <summary>
        /// コンテンツ公開開始日時
        /// </summary>
        [DataMember(Name = "publicationBeginAt")]
        public DateTime? PublicationBeginAt { get; set; }

        /// <summary>
        /// コンテンツ掲載終了日時
        /// </summary>
        [DataMember(Name = "publicationEndAt")]
        public DateTime? PublicationEndAt { get; set; }

        /// <summary>
        /// サーバ上でのコンテンツ更新日時
        /// </summary>
        [DataMember(Name = "lastUpdatedOnCmsAt")]
        public DateTime? LastUpdatedOnCmsAt { get; set; }

        /// <summary>
        /// ダウンロードされた日時
        /// </summary>
        public DateTime? DownloadedAt { get; set; }

        /// <summary>
        /// ダウンロードされた日時
        /// </summary>
        [Ignore, DataMember(Name = "downloadedAt")]
        public string DownloadedAtAsString
        {
            get
            {
                return EntityUtil.CreateISODateTimeStringValue(DownloadedAt);
            }
            private set { }
        }

        /// <summary>
        /// 表示タイプ
        /// </summary>
        public string ViewType { get; set; }

        /// <summary>
        /// Read-only typed view of ViewType, as with ContentStatus.
        /// </summary>
        [Ignore]
        public ViewType ViewTypeAsViewType { get { return CDef.ViewType.CodeOf(ViewType); } }

        [Ignore]
        public string ViewTypeAlias
        {
            get
            {
                var enumItem = ViewTypeAsViewType;
                // Null, not empty, when ViewType does not map to a value.
                return enumItem?.Alias;
            }
        }

        /// <summary>
        /// アクセス先 URL
        /// </summary>
        [DataMember(Name = "url")]
        public string Url { get; set; }

        /// <summary>
        /// アプリケーション URL
        /// </summary>
        [DataMember(Name = "applicationUrl")]
        public string ApplicationUrl { get; set; }

        /// <summary>
        /// アクセス失敗時の URL
        /// </summary>
        public string FailureUrl { get; set; }

        /// <summary>
        /// 説明
        /// </summary>
        [DataMember(Name = "description")]
        public string Description { get; set; }

        /// <summary>
        /// サーバー ID
        /// </summary>
        public int? ServerId { get; set; }

        /// <summary>
        /// ユーザー ID
        /// </summary>
        public int? UserId { get; set; }

        /// <summary>
        /// HTTP ETag
        /// </summary>
        public string ETag { get; set; }

        /// <summary>
        /// コンテンツスラグ
        /// </summary>
        [DataMember(Name = "slug")]
        public string Slug { get; set; }

        /// <summary>
        /// 外部アプリ連携の制限の要否
        /// </summary>
        [Ignore]
        public bool IsDownloadRestricted { get; set; }

        /// <summary>
        /// CMS での制御コード
        /// </summary>
        [DataMember(Name = "contentCode"), Indexed]
        public string Code { get; set; }

        /// <summary>
        /// 画面パス
        /// </summary>
        [DataMember(Name = "hierarchy_path")]
        public string HierarchyPath { get; set; }

        /// <summary>
        /// CMS 連携をしない擬似コンテンツに対して設定する、WebView で呼んだときのリダイレクト用コード
        /// </summary>
        [DataMember(Name = "fakeCode"), Ignore]
        public string FakeCode { get; set; }

        /// <summary>
        /// GET メソッドの呼び出し時に付与するクエリ文字列
        /// </summary>
        [DataMember(Name = "query"), Ignore]
        public string Query { get; set; }

        /// <summary>
        /// 一括ダウンロードでコンテンツをダウンロードした時点の最終サイズ
        /// </summary>
        public long SizeForStorage { get; set; }

        /// <summary>
        /// 一括ダウンロードでコンテンツをダウンロードした時点の最終サイズ
        /// </summary>
        [DataMember(Name = "sizeFormatted"), Ignore]
        public string SizeFormatted
        {
            get
            {
                // Display form of SizeForStorage from NumberUtil.GetFormatSizeString; the stored
                // long is not serialized, only this string.
                return NumberUtil.GetFormatSizeString(SizeForStorage);
            }
            private set { }
        }

        /// <summary>
        /// 画面の暗号化の要否
        /// </summary>
        public int EncryptedFlag { get; set; }

        /// <summary>
        /// サーバー側に呼び出された最終日時
        /// </summary>
        public DateTime LastCheckTimeOnCmsAt { get; set; }

        /// <summary>
        /// サーバー側に呼び出されたレスポンスヘッダの "Last-Modified" の値
        /// </summary>
        public DateTime? UpdatedAtOnCmsOnDownloaded { get; set; }

        /// <summary>
        /// ダウンロード時のせ接続先 URL
        /// </summary>
        [Ignore]
        public string UrlDownloadedFrom { get; set; }

        /// <summary>
        /// ダウンロード元ポータルのエンティティ
        /// </summary>
        [Ignore]
        public Server Server { get; set; }

        /// <summary>
        /// ダウンロード元ミドルウェアユーザーのエンティティ
        /// </summary>
        [Ignore]
        public User User { get; set; }

        /// <summary>
        /// 一時ファイルであるかを示す
        /// </summary>
        [Ignore]
        public bool IsTemporary { get; set; }

        /// <summary>
        /// コンテンツがフォルダであるかを示す
        /// </summary>
        [Ignore]
        public virtual bool IsFolder
        {
            get
            {
                // Delegates to CDef.ContentType.IsFolder with the typed value, which may be null
                // for an unknown code.
                return CDef.ContentType.IsFolder(ContentTypeAsContentType);
            }
        }

        /// <summary>
        /// コンテンツの起点として設定されているかを示す
        /// </summary>
        [Ignore]
        public virtual bool IsHomepage
        {
            // && binds before ||, so this is true for the TopPage type, or for a folder whose
            // ContentUuidParent is null or empty; a non-folder without a parent stays false.
            get { return ContentTypeAsContentType == CDef.ContentType.TopPage || IsFolder && string.IsNullOrEmpty(ContentUuidParent); }
        }

        /// <summary>
        /// 更新フラグ
        /// </summary>
        [Ignore, DataMember(Name = "isUpdatable")]
        public virtual bool IsUpdatable
        {
            // True only for status Updatable; the empty protected setter gives the serializer a
            // set accessor and discards incoming values.
            get { return ContentStatusAsContentStatus == CDef.ContentStatus.Updatable; }
            protected set { }
        }

        /// <summary>
        /// v2.0 JS との互換性キープ用
        /// </summary>
        [Ignore, Obsolete("v2.0 JS との互換性キープ用"), DataMember(Name = "updatableFlag")]
        public virtual bool UpdatableFlag
        {
            // Mirrors IsUpdatable under the serialized name updatableFlag; writes are discarded.
            get { return IsUpdatable; }
            protected set { }
        }

        /// <summary>
        /// アプリケーション内遷移かを示すフラグ
        /// </summary>
        [Ignore]
        public virtual bool IsWebViewInternalMove { get { return ViewTypeAsViewType == CDef.ViewType.InternalOnly; } }

        /// <summary>
        /// 新着フラグ
        /// </summary>
        [Ignore, DataMember(Name = "isNew")]
        public virtual bool IsNew { get; set; }
        /// <summary>
        /// v2.0 JS との互換性キープ用
        /// </summary>
        [Ignore, Obsolete("v2.0 JS との互換性キープ用"), DataMember(Name = "newFlag")]
        public virtual bool NewFlag
        {
            // Mirrors IsNew as newFlag; IsNew is marked Ignore, so it is set in memory and never
            // stored.
            get { return IsNew; }
            protected set { }
        }

        /// <summary>
        /// This also runs before inserts, because PrepareForInserting calls this virtual method.
        /// After UpdatedAt is stamped, only null members get defaults: status Downloaded, a
        /// publication window from DATE_BEGIN to DATE_END, and view type NotSpecified. An empty
        /// string is not null and is kept as is.
        /// </summary>
        public override void PrepareForUpdating(DateTime? now = null)
        {
            base.PrepareForUpdating(now);
            if (ContentStatus == null)
            {
                ContentStatus = CDef.ContentStatus.Downloaded.Code;
            }
            if (PublicationBeginAt == null)
            {
                // DATE_BEGIN and DATE_END are UTC instants converted to local time, the same kind
                // of value as the DateTime.Now used for UpdatedAt.
                PublicationBeginAt = AbsBspfEntity.DATE_BEGIN;
            }

            if (PublicationEndAt == null)
            {
                PublicationEndAt = DATE_END;
            }

            if (ViewType == null)
            {
                ViewType = CDef.ViewType.NotSpecified.Code;
            }
        }

        /// <summary>
        /// 与えられた Content エンティティのサーバ上での更新日時が、本 Content エンティティをダウンロードした時点の更新日時より新しいかどうかを判定する
        /// </summary>
        /// <param name="beforeContent">比較対象のコンテンツ</param>
        /// <returns>true: beforeContent の方が新しい。false: 新しくない、または判定できない。</returns>
        public bool IsUpdatableContent(Content beforeContent)
        {
            // The contents cannot be compared, so the result is false, when beforeContent is null,
            // has no server update time, or has a different UUID. The UUID test is an exact,
            // case-sensitive string compare.
            if (beforeContent?.LastUpdatedOnCmsAt == null || beforeContent.ContentUuid != ContentUuid)
            {
                return false;
            }

            // ダウンロードしたときの更新日時がなければ判定できない
            if (UpdatedAtOnCmsOnDownloaded == null)
            {
                return false;
            }

            // Only a strictly later time counts, so equal times give false. For example, a
            // recorded time of 10:00 and a server time of 10:05 give true.
            return beforeContent.LastUpdatedOnCmsAt.Value > UpdatedAtOnCmsOnDownloaded.Value;
        }

    }
}
