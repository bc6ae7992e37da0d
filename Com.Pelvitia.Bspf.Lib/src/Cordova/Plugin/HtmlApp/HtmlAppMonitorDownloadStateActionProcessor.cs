/*
 * Handles the synchronous "monitorDownloadState" action. It parses an entryId, loads the download
 * batch with that id, and reports the batch's progress as a numeric status plus a content id taken
 * from the batch UUID. Only batches that belong to the current server and the logged-in user are
 * visible. Any other id, an id that is not an integer, or a missing argument all give the same
 * invalid-parameters response. For finished batches the status comes from the result reason; for
 * other states it is the process state's code.
 */
using System.Runtime.Serialization;
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Logic;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity.Log;
using Com.Pelvitia.Bspf.Lib.Util;
using log4net;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.HtmlApp
{
    public class HtmlAppMonitorDownloadStateActionProcessor : AbsHtmlAppActionProcessor, IActionProcessor
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(HtmlAppDownloadContentActionProcessor));

        /// <summary>
        /// Status values sent to the caller. Only RESULT_STATUS_NOPROCESS, RESULT_STATUS_FAILED and
        /// RESULT_STATUS_NOTFOUND are assigned in this class; every other value reaches the caller
        /// as the parsed process-state code.
        /// </summary>
        public const int RESULT_STATUS_NOPROCESS = 0;
        public const int RESULT_STATUS_WAIT = 1;
        public const int RESULT_STATUS_INPROESS = 2;
        public const int RESULT_STATUS_STOP = 3;
        public const int RESULT_STATUS_DONWLOADED = 9;
        public const int RESULT_STATUS_FAILED = -1;
        public const int RESULT_STATUS_NOTFOUND = -2;

        public override string Name
        {
            get
            {
                return "monitorDownloadState";
            }
        }

        public override bool IsAsync
        {
            get { return false; }
        }

        public override IActionResponse Execute(string callbackId, string args)
        {
            BasicActionArgument<HtmlAppMonitorDownloadStateArgs> aa = PluginUtil.ParseCommandOption<HtmlAppMonitorDownloadStateArgs>(args);
            // Logged before validation, so every call is recorded, including ones that are later
            // rejected.
            InsertOperationLog(Context, GetContentOfApplication(aa));

            if (aa.Argument == null || string.IsNullOrWhiteSpace(aa.Argument.EntryId))
            {
                return new BasicActionResponse<object>(aa)
                {
                    Status = new ActionResponseStatus()
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_INVALID_PARAMS,
                        Message = "Invalid Parameters."
                    },
                };
            }
            int batchId;
            // entryId arrives as a string and must parse as an Int32: "42" passes, while "4.2" or
            // "abc" are rejected.
            if (!int.TryParse(aa.Argument.EntryId, out batchId))
            {
                return new BasicActionResponse<object>(aa)
                {
                    Status = new ActionResponseStatus()
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_INVALID_PARAMS,
                        Message = "Invalid Parameters."
                    },
                };
            }

            IBatchDownloadManager mgr = Context.PersistenceManager.BatchDownloadManager;
            BatchDownload batch;
            int? contentId = null;
            // This starting value is overwritten whenever a batch is found, and the branch for a
            // missing batch returns early.
            int status = RESULT_STATUS_NOPROCESS;

            batch = mgr.SelectByKey(batchId);
            // A batch owned by another server or user is treated exactly like a missing id, so
            // callers cannot read other users' batches.
            if (batch != null && batch.ServerId == Context.Server.Id && batch.UserId == Context.LoginInfo.UserId)
            {
                Logger.DebugFormat("id = {0}, name={1}, state={2}, reason={3}", batch.Id, batch.Name, batch.DownloadingState, batch.ResultReason);

                // Everything after the first two characters of the UUID is parsed as the content
                // id, so "AB123" gives 123; a blank UUID or one of two characters or fewer leaves
                // contentId null.
                if (!string.IsNullOrWhiteSpace(batch.Uuid) && batch.Uuid.Length > 2)
                {
                    contentId = int.Parse(batch.Uuid.Substring(2));
                }

                // The process state's code string is taken directly as the numeric status.
                status = int.Parse(batch.DownloadingStateAsProcessState.Code);

                bool bIsFinish = batch.DownloadingStateAsProcessState == ProcessState.Finished;
                // A finished batch overrides that code: reason Error404 gives -2, any reason other
                // than Complete gives -1, and Complete keeps the parsed code.
                if (bIsFinish && batch.ResultReason == DownloadResult.Error404.Code)
                {
                    status = RESULT_STATUS_NOTFOUND;
                }
                else if (bIsFinish && batch.ResultReason != DownloadResult.Complete.Code)
                {
                    status = RESULT_STATUS_FAILED;
                }
            }
            else
            {
                return new BasicActionResponse<object>(aa)
                {
                    Status = new ActionResponseStatus()
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_INVALID_PARAMS,
                        Message = "Invalid Parameters."
                    },
                };

            }

            // EntryId echoes the parsed batch id from the request.
            HtmlAppActionResponse<HtmlAppMonitorDownloadState> response = new HtmlAppActionResponse<HtmlAppMonitorDownloadState>(aa)
            {
                Result = new HtmlAppMonitorDownloadState()
                {
                    Status = status,
                    EntryId = batchId,
                    ContentId = contentId,
                }
            };

            return response;
        }

        /// <summary>
        /// Writes an operation log of type MonitorDownloadState. When the helper returns null,
        /// nothing is written to the logger; a null content shows as "N/A" in the log line.
        /// </summary>
        protected virtual void InsertOperationLog(IBspfContext context, Content content)
        {
            OperationLog opLog = LogEntityUtil.InsertOperationLogFromContent(content, Context,
                UserOperationType.MonitorDownloadState, null, null);
            if (opLog == null)
            {
                return;
            }
            string contentName = content == null ? "N/A" : content.ContentName;
            string contentUuid = content == null ? "N/A" : content.ContentUuid;
            Logger.InfoFormat("Insert operation log (ID: {0}, OP: {1}, Page: {2}, UUID: {3}, Name: {4})", 
                opLog.Id, 
                opLog.OperationCodeAlias, 
                opLog.TargetTypeAlias, 
                contentUuid,
                contentName);
        }


        #region メッセージボディ

        /// <summary>
        /// 引数
        /// </summary>
        [DataContract]
        public class HtmlAppMonitorDownloadStateArgs
        {
            /// <summary>
            /// ContentID(コンテンツID)
            /// </summary>
            [DataMember(Name = "entryId")]
            public string EntryId { get; set; }
        }

        [DataContract]
        public class HtmlAppMonitorDownloadState
        {
            [DataMember(Name = "status")]
            public int Status { get; set; }

            [DataMember(Name = "entryId")]
            public int EntryId { get; set; }

            /// <summary>
            /// Nullable, because a batch UUID that is too short yields no content id.
            /// </summary>
            [DataMember(Name = "contentId")]
            public int? ContentId { get; set; }

        }


        #endregion
    }
}
