using SQLite;
using System.Runtime.Serialization;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Entity.Log
{
    /// <summary>
    /// HTMLアプリの生ログ情報を保存するテーブルのレコードに対応するクラス
    /// このテーブルからCMSログに取り込まれていない場合は、USAログが登録されていない。
    /// そのコンテンツは削除、差し替え、もしくは一般ユーザ権限がなくなっている可能性が高い。 
    /// </summary>
    [Table(TABLENAME), DataContract]
    public class HtmlAppLog : AbsLogEntity
    {
        /// <summary>
        /// テーブル名
        /// </summary>
        public const string TABLENAME = "html_app_logs";
        /// <summary>
        /// メッセージの最大文字数
        /// </summary>
        public const int MaxLengthOfMessage = 1024;

        /// <summary>
        /// ポータル（サーバー）ごとに保存する最大数
        /// </summary>
        public const int MaxRecordCountPerPortal = 1000;

        #region プロパティ
        /// <summary>
        /// コンテンツUUID
        /// </summary>
        public string ContentUuid { get; set; }

        /// <summary>
        /// コンテンツID（CMS側）
        /// </summary>
        [DataMember(Name = "content_id")]
        public string ContentIdInCms { get; set; }

        /// <summary>
        /// コンテンツ名（表示用）
        /// </summary>
        [DataMember(Name = "content_name"), MaxLength(int.MaxValue)]
        public string ContentName { get; set; }

        /// <summary>
        /// コンテンツコード
        /// </summary>
        [DataMember(Name = "content_code")]
        public string ContentCode { get; set; }

        /// <summary>
        /// APPキー
        /// </summary>
        [DataMember(Name = "app_code")]
        public string AppKey { get; set; }

        /// <summary>
        /// ログカテゴリー名
        /// </summary>
        [DataMember(Name = "logcategory_name")]
        public string LogCategoryName { get; set; }

        /// <summary>
        /// フェイクコード
        /// </summary>
        [DataMember(Name = "fake_code")]
        public string FakeCode { get; set; }

        /// <summary>
        /// クエリー文字
        /// </summary>
        [DataMember(Name = "query")]
        public string Query { get; set; }
        #endregion
    }
}
