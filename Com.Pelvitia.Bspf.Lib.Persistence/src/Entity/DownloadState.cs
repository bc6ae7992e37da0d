/*
 * Maps one row of download_states, which records a single content download. Each row holds the
 * content's identity, size and URL, progress, start and end times, a processing state and a result
 * reason, and is tied by integer keys to a user, a server and, optionally, a batch download. A
 * record is normally built from a Content, which stamps the start time and the NotStarted state;
 * SetupFinished later closes it out. State and reason are stored as raw code strings and are
 * converted to ProcessState and DownloadResult objects, and to display aliases, on every read. The
 * ISO date strings exist only for DataContract serialization and are not columns.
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
    public class DownloadState : AbsBspfEntity
    {
        /// <summary>
        /// テーブル名
        /// </summary>
        public const string TABLENAME = "download_states";

        /// <summary>
        /// 外部キー制約（一括ダウンロードの削除で連鎖削除）。テーブル作成時に BspfSqliteOpenHelper が付与する。
        /// </summary>
        public const string ForeignStatement = "FOREIGN KEY(BatchDownloadId) REFERENCES batch_downloads (Id) ON DELETE CASCADE";

        /// <summary>
        /// フィールド名: UserId
        /// </summary>
        public const string FIELD_USER_ID = "UserId";

        /// <summary>
        /// フィールド名: BatchDownloadId
        /// </summary>
        public const string FIELD_BATCH_DOWNLOAD_ID = "BatchDownloadId";

        /// <summary>
        /// フィールド名: DownloadingState
        /// </summary>
        public const string FIELD_DOWNLOADING_STATE = "DownloadingState";

        /// <summary>
        /// フィールド名: ServerId
        /// </summary>
        public const string FIELD_SEVER_ID = "ServerId";

        /// <summary>
        /// 作成
        /// </summary>
        public DownloadState() : this(null) { }

        /// <summary>
        /// 作成
        /// </summary>
        public DownloadState(Content src)
        {
            // The parameterless constructor arrives here with null and leaves every property at
            // its default, which is the path SQLite-net uses when it materializes rows. Only a
            // non-null Content triggers the copy below.
            if (src == null)
            {
                // Do nothing
            }
            else
            {
                ContentName = src.ContentName;
                ContentType = src.ContentType;
                ContentUuid = src.ContentUuid;
                ContentCode = src.Code;
                // End time and progress start empty, and the start time is the local DateTime.Now
                // at the moment of construction. SetupFinished later fills in the end fields.
                DownloadEndedAt = null;
                DownloadProgress = null;
                DownloadStartedAt = DateTime.Now;
                // Goes through the typed setter, so DownloadingState receives
                // ProcessState.NotStarted.Code.
                DownloadingStateAsProcessState = ProcessState.NotStarted;
                // Size and Url are snapshots of the Content's SizeForStorage and UrlDownloadedFrom
                // taken at construction. Later changes to the Content are not reflected here.
                Size = src.SizeForStorage;
                Url = src.UrlDownloadedFrom;
            }
        }

        #region プロパティ
        /// <summary>
        /// コンテンツUUID
        /// </summary>
        [DataMember(Name = "contentUuid")]
        public string ContentUuid { get; set; }

        /// <summary>
        /// コンテンツID（CMS側）
        /// </summary>
        [DataMember(Name = "contentCode")]
        public string ContentCode { get; set; }

        /// <summary>
        /// コンテンツ名（表示用）
        /// </summary>
        [DataMember(Name = "contentName"), MaxLength(int.MaxValue)]
        public string ContentName { get; set; }

        /// <summary>
        /// コンテンツ種別(CMSから受け取ったコード値)
        /// </summary>
        [DataMember(Name = "contentType")]
        public string ContentType { get; set; }

        /// <summary>
        /// コンテンツ種別
        /// </summary>
        [Ignore]
        public Com.Pelvitia.Bspf.Lib.Persistence.CDef.ContentType ContentTypeAsContentType
        {
            get { return Com.Pelvitia.Bspf.Lib.Persistence.CDef.ContentType.CodeOf(ContentType); }
            // As in the other entities, the setter reads value.Code without a null check, so
            // assigning null throws a NullReferenceException.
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
                // Yields an empty string, not null, when CodeOf returns null.
                return type == null ? String.Empty : type.Alias;
            }
        }

        /// <summary>
        /// サーバーに対する外部キー
        /// </summary>
        public int ServerId
        {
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
        /// ダウンロード進捗 (0-100 の整数)
        /// </summary>
        public int? DownloadProgress { get; set; }
        /// <summary>
        /// ダウンロード開始日時
        /// </summary>
        public DateTime? DownloadStartedAt { get; set; }

        /// <summary>
        /// ダウンロード開始日時 (シリアル化時はISO-8601に準拠した日時文字列)
        /// </summary>
        [Ignore, DataMember(Name = "downloadStartedAt")]
        public String DownloadStartedAtAsString
        {
            // Marked Ignore, so it is not a column; only DataContract serialization emits it. It
            // is recomputed from DownloadStartedAt on each read, and the empty private setter
            // drops any incoming value.
            get { return EntityUtil.CreateISODateTimeStringValue(DownloadStartedAt); }
            private set { }
        }
        /// <summary>
        /// ダウンロード完了日時
        /// </summary>
        public DateTime? DownloadEndedAt { get; set; }

        /// <summary>
        /// ダウンロード完了日時 (シリアル化時はISO-8601に準拠した日時文字列)
        /// </summary>
        [DataMember(Name = "downloadEndedAt"), Ignore]
        public String DownloadEndedAtAsString
        {
            // Same pattern as DownloadStartedAtAsString, driven by DownloadEndedAt.
            get { return EntityUtil.CreateISODateTimeStringValue(DownloadEndedAt); }
            private set { }
        }

        /// <summary>
        /// ダウンロード中ステータス(CMSから受け取ったコード値)
        /// </summary>
        [DataMember(Name = "downloadingState")]
        public string DownloadingState
        {
            get;
            set;
        }

        /// <summary>
        /// ダウンロード中ステータス
        /// </summary>
        [Ignore]
        public ProcessState DownloadingStateAsProcessState
        {
            // A null ProcessState clears the stored code to null. The getter maps the code back
            // through ProcessState.CodeOf on every read.
            set { DownloadingState = value == null ? null : value.Code; }
            get { return ProcessState.CodeOf(DownloadingState); }
        }

        /// <summary>
        /// ダウンロード中ステータス (表示用の文字列)
        /// </summary>
        [Ignore]
        public string DownloadingStateAlias
        {
            get
            {
                var a = DownloadingStateAsProcessState;
                // Unlike ContentTypeAlias, this returns null rather than an empty string when no
                // state object is found.
                return a == null ? null : a.Alias;
            }
        }

        /// <summary>
        /// ダウンロード件理由(CMS経由DLおよびRRPから受け取ったコード値)
        /// </summary>
        [DataMember(Name = "resultReason")]
        public string ResultReason { get; set; }

        /// <summary>
        /// ダウンロード件理由
        /// </summary>
        [Ignore]
        public DownloadResult ResultReasonAsDownloadResult
        {
            // A null DownloadResult stores null. Reads go through DownloadResult.CodeOf each time,
            // so ResultReasonAlias always follows the current ResultReason.
            set { ResultReason = (value == null ? null : value.Code); }
            get { return DownloadResult.CodeOf(ResultReason); }
        }

        /// <summary>
        /// ダウンロード件理由(表示用の文字列)
        /// </summary>
        public string ResultReasonAlias
        {
            get
            {
                var a = ResultReasonAsDownloadResult;
                return a == null ? null : a.Alias;
            }
        }

        /// <summary>
        /// 説明
        /// </summary>
        [DataMember(Name = "description")]
        public string Description { get; set; }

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
        /// ダウンロードが終了したことを示す情報を一連にセットする
        /// </summary>
        /// <param name="now">ダウンロード完了日時</param>
        public void SetupFinished(DateTime? now = null)
        {
            // With no argument the local clock is used; a caller may pass an explicit time
            // instead.
            if (!now.HasValue)
            {
                now = DateTime.Now;
            }
            DownloadEndedAt = now;
            DownloadingState = ProcessState.Finished.Code;
            // Progress is set to 100 no matter what value it held before.
            DownloadProgress = 100;
            // Only a Running reason is promoted to Complete. Any other reason, including null, is
            // left as it was, so a reason recorded earlier survives the call. For example, Running
            // becomes Complete, while any non-Running code stays unchanged.
            if (ResultReasonAsDownloadResult == DownloadResult.Running)
            {
                ResultReason = DownloadResult.Complete.Code;
            }
        }

        /// <summary>
        /// バッチダウンロードに対する外部キー
        /// </summary>
        [DataMember(Name = "batchDownloadId")]
        public int? BatchDownloadId
        {
            get;
            set;
        }
        /// <summary>
        /// バッチダウンロード
        /// </summary>
        [Ignore]
        public BatchDownload BatchDownload
        {
            get;
            set;
        }
        /// <summary>
        /// サイズ
        /// </summary>
        [DataMember(Name = "size")]
        public long Size
        {
            get;
            set;
        }

        /// <summary>
        /// URL(DL時に指定されたURL。古いCMSでは取得できない)
        /// </summary>
        [DataMember(Name = "url")]
        public string Url
        {
            get;
            set;
        }
        #endregion
    }
}
