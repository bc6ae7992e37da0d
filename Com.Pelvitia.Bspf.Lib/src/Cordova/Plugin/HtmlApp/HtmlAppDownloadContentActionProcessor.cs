/*
 * Handles the asynchronous "downloadContent" action. It logs the request, checks the argument and
 * the online state, asks the CMS for the content matching the given code, and queues a download
 * batch for the first match. Each failure path returns a BasicActionResponse whose status code
 * separates invalid input, offline, server error and not found. On success the caller gets the new
 * batch record's Id as entryId, which is the value the "monitorDownloadState" action accepts to
 * report progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Logic;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity.Log;
using Com.Pelvitia.Bspf.Lib.Util;
using log4net;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.HtmlApp
{
    public class HtmlAppDownloadContentActionProcessor : AbsHtmlAppActionProcessor, IActionProcessor
    {
        /// <summary>
        /// Class-level logger shared by the queue and operation-log messages.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(HtmlAppDownloadContentActionProcessor));
        
        public override string Name
        {
            get
            {
                return "downloadContent";
            }
        }

        /// <summary>
        /// True, so ExecuteAsync, which awaits the CMS call and the batch registration, does the
        /// work; Execute is not overridden in this class.
        /// </summary>
        public override bool IsAsync
        {
            get { return true; }
        }

        public override async Task<IActionResponse> ExecuteAsync(string callbackId, String args)
        {
            BasicActionArgument<HtmlAppDownloadContentArgs> aa = PluginUtil.ParseCommandOption<HtmlAppDownloadContentArgs>(args);
            // Runs before any validation, so requests with bad parameters or made while offline
            // are still logged; the content from GetContentOfApplication may be null, which
            // InsertOperationLog handles.
            InsertOperationLog(Context, GetContentOfApplication(aa));

            // A missing argument object or a blank contentIdCode fails here, before any network
            // work.
            if (aa.Argument == null || string.IsNullOrWhiteSpace(aa.Argument.ContentIdCode))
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

            // Checked before the CMS call so no request is attempted without a connection;
            // reported as bad gateway.
            if (Context.IsOffline)
                {
                return new BasicActionResponse<object>(aa)
                {
                    Status = new ActionResponseStatus()
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_BAD_GATEWAY,
                        Message = "Offline."
                    },
                };
            }

            try
            {
                string batchUuid = null;
                
                // Looks the content up on the server for the current login; only the code is
                // passed and the last two parameters are null.
                var result = await Context.CreateCmsInterface(Context.Server).GetContents(Context.LoginInfo, aa.Argument.ContentIdCode, null, null);
                // Only the first error is reported, formatted as code:message, so code "E1" with
                // message "x" gives "E1:x".
                if (result.Errors != null && 0 < result.Errors.Count)
                {
                    return new BasicActionResponse<object>(aa)
                    {
                        Status = new ActionResponseStatus()
                        {
                            Code = ActionResponseStatusCode.STATUS_CODE_FAILED_SERVER_ERROR,
                            Message = String.Format("{0}:{1}", result.Errors[0].Code, result.Errors[0].Message),
                        },
                    };
                }
                if (result.Contents != null && 0 < result.Contents.Count)
                {
                    // Only the first returned content is used; its ContentId is turned into a
                    // string and then into the UUID form under which the batch is registered.
                    batchUuid = ContentUtil.GetUuidOfContent("" + result.Contents[0].ContentId);
                } else
                {
                    return new BasicActionResponse<object>(aa)
                    {
                        Status = new ActionResponseStatus()
                        {
                            Code = ActionResponseStatusCode.STATUS_CODE_FAILED_NOT_FOUND,
                            Message = "Not found.",
                        },
                    };
                }
                
                // Registration happens only after a content was found, so no batch is created for
                // an unknown code.
                IActionResponse ret = await Queue(aa, batchUuid);
                return ret;
            }
            catch (BspfWebException bsew)
            {
                // Web failures from the CMS lookup or from queueing become a server-error status
                // carrying the exception message; other exception types are not caught here.
                return new BasicActionResponse<object>(aa)
                {
                    Status = new ActionResponseStatus()
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_SERVER_ERROR,
                        Message = bsew.Message
                    },
                };
            }
        }

        /// <summary>
        /// Registers a download batch for the content UUID and wraps the resulting batch Id in the
        /// success response.
        /// </summary>
        private async Task<IActionResponse> Queue(BasicActionArgument<HtmlAppDownloadContentArgs> aa, string downloadContentUuid)
        {
            BatchDownload batch = await new BatchDownloadLogic(Context).RegisterWithDuplicatedCheck(Context, downloadContentUuid);
            if (batch == null)
            {
                // A null batch is reported as a server error with no message text.
                return new HtmlAppActionResponse<int>(aa)
                {
                    Status = new ActionResponseStatus()
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_SERVER_ERROR,
                    },
                };
            }
            Logger.Info("Queue record id is " + batch.Id+".");
            
            // Status is always "success" on this path; EntryId is the stored batch record's Id,
            // which the monitor action later parses back from its entryId argument.
            HtmlAppActionResponse<HtmlAppDownloadContentResponse> response = new HtmlAppActionResponse<HtmlAppDownloadContentResponse>(aa)
            {
                Result = new HtmlAppDownloadContentResponse()
                {
                    EntryId =  batch.Id,
                    Status = "success"
                }
            };

            return response;
        }

        /// <summary>
        /// Writes an operation log of type ContentDownloadApi for the content. When the helper
        /// returns null, nothing is written to the logger; a null content shows as "N/A" in the log
        /// line.
        /// </summary>
        protected virtual void InsertOperationLog(IBspfContext context, Content content)
        {
            OperationLog opLog = LogEntityUtil.InsertOperationLogFromContent(content, Context,
                UserOperationType.ContentDownloadApi, null, null);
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

        #region リクエスト

        /// <summary>
        /// リクエストボディ
        /// </summary>
        [DataContract]
        public class HtmlAppDownloadContentArgs
        {
            /// <summary>
            /// ContentID(コンテンツID)
            /// </summary>
            [DataMember(Name = "contentIdCode")]
            public string ContentIdCode { get; set; }
        }

        /// <summary>
        /// Success payload, serialized under the names "status" and "entryId".
        /// </summary>
        [DataContract]
        public class HtmlAppDownloadContentResponse
        {
            [DataMember(Name = "status")]
            public string Status { get; set; }

            /// <summary>
            /// ContentID(コンテンツID)
            /// </summary>
            [DataMember(Name = "entryId")]
            public int EntryId { get; set; }
        }
        #endregion
    }
}
