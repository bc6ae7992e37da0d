/*
 * Persisted record of one bulk download for a server and user. It holds start and end times, a
 * processing state code, a result code, and total, failed and successful counts for each of three
 * kinds of item: contents, folders and miscs. Progress is derived from the counters:
 * IsProcessCompleted compares finished items against totals, and IsFailureExist checks the failed
 * counts. SetupFinished closes the run and, when the result is still Running, picks the final
 * result from the counters. Date and size members have string forms used only for serialization,
 * and code columns have typed Ignore wrappers.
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
    /// 一括ダウンロード
    /// </summary>
    [Table(TABLENAME), DataContract]
    public class BatchDownload : AbsBspfEntity
    {
        #region SQLite テーブル名・カラム名
        /// <summary>
        /// Table name bound through the Table attribute; the field constants mirror property names
        /// for hand-written SQL.
        /// </summary>
        public const string TABLENAME = "batch_downloads";
        public const string FIELD_USER_ID = "UserId";
        public const string FIELD_SERVER_ID = "ServerId";
        public const string FIELD_DOWNLOAD_TYPE = "DownloadType";
        public const string FIELD_DOWNLOAD_STATE = "DownloadingState";
        public const string FIELD_COMPLETION_NOTICE = "CompletionNotice";
        #endregion

        /// <summary>
        /// Stored but not serialized, since it has no DataMember; Server and User below are ignored
        /// object slots for the related rows, not columns.
        /// </summary>
        public int ServerId { get; set; }

        [Ignore]
        public Server Server { get; set; }

        public int UserId { get; set; }

        [Ignore]
        public User User { get; set; }

        /// <summary>
        /// ダウンロード開始時刻
        /// </summary>
        public DateTime? DownloadStartedAt { get; set; }

        /// <summary>
        /// Serialized as downloadStartedAt in place of the stored DateTime?, built by
        /// EntityUtil.CreateISODateTimeStringValue. The empty private setter lets
        /// DataContractSerializer handle the member while dropping incoming values.
        /// </summary>
        [Ignore, DataMember(Name = "downloadStartedAt")]
        public string DownloadStartedAtAsString
        {
            get
            {
                return EntityUtil.CreateISODateTimeStringValue(DownloadStartedAt);
            }
            private set { }
        }

        /// <summary>
        /// ダウンロード終了時刻
        /// </summary>
        public DateTime? DownloadEndedAt { get; set; }

        [DataMember(Name = "downloadEndedAt"), Ignore]
        public string DownloadEndedAtAsString
        {
            get
            {
                return EntityUtil.CreateISODateTimeStringValue(DownloadEndedAt);
            }
            private set { }
        }

        /// <summary>
        /// ダウンロード状態
        /// </summary>
        [DataMember(Name = "downloadingState")]
        public string DownloadingState { get; set; }

        /// <summary>
        /// Typed view of DownloadingState; setting null clears it.
        /// </summary>
        [Ignore]
        public ProcessState DownloadingStateAsProcessState
        {
            get { return ProcessState.CodeOf(DownloadingState); }
            set { DownloadingState = value?.Code; }
        }

        /// <summary>
        /// 総コンテンツ数
        /// </summary>
        [DataMember(Name = "countOfAllContents")]
        public int CountOfAllContents { get; set; }

        /// <summary>
        /// 総フォルダ数
        /// </summary>
        [DataMember(Name = "countOfAllFolders")]
        public int CountOfAllFolders { get; set; }

        /// <summary>
        /// 総ファイル数
        /// </summary>
        [DataMember(Name = "countOfAllMiscs")]
        public int CountOfAllMiscs { get; set; }

        /// <summary>
        /// 失敗したコンテンツ数
        /// </summary>
        [DataMember(Name = "countOfFailedContents")]
        public int CountOfFailedContents { get; set; }

        /// <summary>
        /// 失敗したフォルダ数
        /// </summary>
        [DataMember(Name = "countOfFailedFolders")]
        public int CountOfFailedFolders { get; set; }

        /// <summary>
        /// 失敗したファイル数
        /// </summary>
        [DataMember(Name = "countOfFailedMiscs")]
        public int CountOfFailedMiscs { get; set; }

        /// <summary>
        /// 成功したコンテンツ数
        /// </summary>
        [DataMember(Name = "countOfSuccessContents")]
        public int CountOfSuccessContents { get; set; }

        /// <summary>
        /// 成功したフォルダ数
        /// </summary>
        [DataMember(Name = "countOfSuccessFolders")]
        public int CountOfSuccessFolders { get; set; }

        /// <summary>
        /// 成功したファイル数
        /// </summary>
        [DataMember(Name = "countOfSuccessMiscs")]
        public int CountOfSuccessMiscs { get; set; }

        /// <summary>
        /// 詳細な結果コード
        /// </summary>
        [DataMember(Name = "resultReason")]
        public string ResultReason { get; set; }

        /// <summary>
        /// Typed view of ResultReason; SetupFinished reads it to check for Running.
        /// </summary>
        [Ignore]
        public DownloadResult ResultReasonAsDownloadResult
        {
            get { return DownloadResult.CodeOf(ResultReason); }
            set { ResultReason = value?.Code; }
        }

        /// <summary>
        /// ダウンロード種別
        /// </summary>
        [DataMember(Name = "downloadType")]
        public string DownloadType { get; set; }

        [Ignore]
        public DownloadType DownloadTypeAsDownloadType
        {
            // Here DownloadType names the string property, so the type is reached through CDef.
            get { return CDef.DownloadType.CodeOf(DownloadType); }
            set { DownloadType = value?.Code; }
        }

        /// <summary>
        /// 説明
        /// </summary>
        [DataMember(Name = "description")]
        public string Description { get; set; }

        /// <summary>
        /// ダウンロードを完了状態とし、結果コードを確定させる
        /// </summary>
        /// <param name="now">作用時刻</param>
        public void SetupFinished(DateTime? now = null)
        {
            // The end time and the Finished state are set unconditionally, even when ResultReason
            // is already final.
            now = now ?? DateTime.Now;
            DownloadEndedAt = now;
            DownloadingState = ProcessState.Finished.Code;
            // Only a Running result is replaced; a result already set elsewhere, such as an error,
            // is kept.
            if (ResultReasonAsDownloadResult == DownloadResult.Running)
            {
                // For example, 4 successes and 1 failure give ErrorPartial, 0 successes and 2
                // failures give ErrorUnknown, and no failures give Complete even if some items
                // were never counted.
                if (IsFailureExist)
                {
                    if (CountOfSuccessContents + CountOfSuccessFolders + CountOfSuccessMiscs > 0)
                    {
                        ResultReason = DownloadResult.ErrorPartial.Code;
                    }
                    else
                    {
                        ResultReason = DownloadResult.ErrorUnknown.Code;
                    }
                }
                else
                {
                    ResultReason = DownloadResult.Complete.Code;
                }
            }
        }

        /// <summary>
        /// サーバ上のコンテンツ名
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// 増分ダウンロードの UUID
        /// </summary>
        public string Uuid { get; set; }

        /// <summary>
        /// API 呼び出し用キー
        /// </summary>
        public string ApiKey { get; set; }

        /// <summary>
        /// API 呼び出し用キーの期限切れ日時
        /// </summary>
        public DateTime ApiKeyExpiredAt { get; set; }

        /// <summary>
        /// ダウンロードするファイルサイズの合計
        /// </summary>
        [DataMember(Name = "size")]
        public long Size { get; set; }

        /// <summary>
        /// ダウンロードするファイルサイズの合計（表示用）
        /// </summary>
        [DataMember(Name = "sizeFormatted"), Ignore]
        public string SizeFormatted
        {
            get
            {
                // Display string from NumberUtil.GetFormatSizeString of Size; it is used for
                // serialization only.
                return NumberUtil.GetFormatSizeString(Size);
            }
            private set { }
        }

        /// <summary>
        /// 増分ダウンロード全体の進捗状態が、終了状態となってる（成功か失敗かを問わない）ことを示す
        /// </summary>
        [Ignore]
        public bool IsProcessCompleted
        {
            get
            {
                // Done when successes plus failures reach the totals. Totals of 5+3+2 = 10 with 8
                // successes and 2 failures give true. With all totals at 0 it is true at once, and
                // counts above the totals also count as done.
                var countOfTotalMember = CountOfAllContents + CountOfAllFolders + CountOfAllMiscs;
                var countOfCompletedMember = CountOfSuccessContents + CountOfSuccessFolders + CountOfSuccessMiscs +
                                             CountOfFailedContents + CountOfFailedFolders + CountOfFailedMiscs;
                return countOfCompletedMember >= countOfTotalMember;
            }
        }

        /// <summary>
        /// ダウンロード・増分ダウンロードにおいて、失敗したものがあることを示す
        /// </summary>
        [Ignore]
        public bool IsFailureExist
        {
            get
            {
                // A single failure of any kind makes this true, regardless of successes.
                return CountOfFailedContents + CountOfFailedFolders + CountOfFailedMiscs > 0;
            }
        }

        /// <summary>
        /// 完了後サマリの出力の要否を示す
        /// </summary>
        [DataMember(Name = "completionNotice")]
        public bool CompletionNotice { get; set; }
    }
}
