/*
 * Maps one row of operation_logs, an operation log entry that DataContract serialization writes
 * out under names such as operation, target_id and target_type. Operation codes and target-type
 * codes are stored as strings and exposed as UserOperationType and OperationTargetType objects and
 * as display aliases. The message text itself lives in the inherited LogMessage. ApplyContentInfo
 * copies a Content's type into the entry and, except for top-page elements, its identifying fields
 * as well, then returns the same instance so calls can be chained.
 */
using System;

using SQLite;
using System.Runtime.Serialization;

using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Util;

namespace Com.Pelvitia.Bspf.Lib.Persistence.Entity.Log
{
    /// <summary>
    /// CMSの操作ログ情報を保存するテーブルのレコードに対応するクラス
    /// </summary>
    [Table(TABLENAME), DataContract]
    public class OperationLog : AbsLogEntity
    {
        /// <summary>
        /// テーブル名
        /// </summary>
        public const string TABLENAME = "operation_logs";

        #region プロパティ

        /// <summary>
        /// 操作メッセージを取得または設定する
        /// </summary>
        [DataMember(Name = "operationMessage"), Ignore]
        public string OperationMessage
        {
            // Alias of the inherited LogMessage, marked Ignore so it adds no column of its own. It
            // only gives the message the serialized name operationMessage.
            get { return LogMessage; }
            set { LogMessage = value; }
        }

        /// <summary>
        /// 対操作コード (CMSから取得した値)
        /// </summary>
        public string OperationCode { get; set; }

        /// <summary>
        /// 操作コード
        /// </summary>
        [Ignore]
        public UserOperationType OperationCodeAsUserOperationType
        {
            get { return UserOperationType.CodeOf(OperationCode); }
            // Assigning null stores null. Reads map the stored string through
            // UserOperationType.CodeOf every time.
            set { OperationCode = value == null ? null : value.Code; }
        }

        /// <summary>
        /// 操作コード (表示用)
        /// </summary>
        [DataMember(Name = "operation"), Ignore]
        public String OperationCodeAlias
        {
            // Serialized as operation and recomputed from OperationCode on each read; the alias is
            // null whenever the lookup yields null. The empty setter drops values read back during
            // deserialization.
            get { var t = OperationCodeAsUserOperationType; return t == null ? null : t.Alias; }
            set { }
        }

        /// <summary>
        /// コンテンツUUID
        /// </summary>
        public string ContentUuid { get; set; }

        /// <summary>
        /// コンテンツID（CMS側）
        /// </summary>
        [DataMember(Name = "target_id")]
        public string ContentIdInCms { get; set; }

        /// <summary>
        /// コンテンツ名（表示用）
        /// </summary>
        [DataMember(Name = "target_name"), MaxLength(int.MaxValue)]
        public string ContentName { get; set; }

        /// <summary>
        /// コンテンツコード (コードでない場合もある)
        /// </summary>
        [DataMember(Name = "target_code")]
        public string ContentCode { get; set; }

        /// <summary>
        /// コンテンツ階層パス
        /// </summary>
        [DataMember(Name = "target_path")]
        public string HierarchyPath { get; set; }

        /// <summary>
        /// 操作対象IDを取得または設定する
        /// </summary>
        [DataMember(Name = "log_code")]
        public string LogCode
        {
            get;
            set;
        }

        /// <summary>
        /// 操作対象種別
        /// </summary>
        public string TargetType { get; set; }

        /// <summary>
        /// 操作対象種別
        /// </summary>
        [Ignore]
        public OperationTargetType TargetTypeAsContentType
        {
            get { return OperationTargetType.CodeOf(TargetType); }
            // Stores the code of the given OperationTargetType, or null for null.
            set { TargetType = value == null ? null : value.Code; }
        }

        /// <summary>
        /// 対象よ種別 (表示用)
        /// </summary>
        [DataMember(Name = "target_type"), Ignore]
        public string TargetTypeAlias
        {
            // Unlike OperationCodeAlias, this falls back to an empty string rather than null.
            get { var t = TargetTypeAsContentType; return t == null ? string.Empty : t.Alias; }
            set { }
        }

        #endregion

        /// <summary>
        /// 引数で指定されたコンテンツの情報を、当該ログに適用する。
        /// なお、nullを指定した場合は何もしない。
        /// </summary>
        /// <param name="c">コンテンツ</param>
        /// <returns>処理の戻り</returns>
        public OperationLog ApplyContentInfo(Content c)
        {
            // A null Content leaves the entry untouched, and the entry is still returned.
            if (c == null)
            {
                // Do nothing.
            }
            else
            {
                var t = c.ContentTypeAsContentType;
                // The target type is written for every non-null Content, including top-page
                // elements. It is derived from the content's own type through
                // OperationTargetType.GetFrom.
                TargetTypeAsContentType = OperationTargetType.GetFrom(t);

                // For top-page elements the code, hierarchy path, CMS ID, name and UUID are not
                // written, so any values already on this entry stay as they were.
                if (!ContentType.IsTopPageElement(t))
                {
                    var code = c.Code;
                    ContentCode = code;
                    HierarchyPath = c.HierarchyPath;
                    // 一口にCMS経由と言っても、URLはあったりなかったりもする。
                    // URL指定でコンテンツに行くための情報も取っておく 
                    var idInCms = EntityUtil.GetIdInCms(c.ContentUuid);
                    ContentIdInCms = idInCms;
                    ContentName = c.ContentName;
                    ContentUuid = c.ContentUuid;
                }
            }
            // Returning this lets a caller create and fill an entry in a single expression.
            return this;
        }
    }
}
