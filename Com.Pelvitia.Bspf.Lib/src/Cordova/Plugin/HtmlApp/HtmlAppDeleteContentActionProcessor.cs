/*
 * Handles the "deleteContents" action from the HTML app by deleting one content item found by a
 * numeric id or a content code. ExecuteAsync parses the JSON arguments and writes an operation log
 * for the content returned by GetContentOfApplication. It then rejects a missing or blank
 * identifier and hands the rest to Delete. Delete resolves the identifier through the content
 * cache for the current login and server, deletes any match through the content file system
 * manager, and waits for the deletion to finish. The caller gets invalid-params, not-found, or a
 * result whose status is "success".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity.Log;
using Com.Pelvitia.Bspf.Lib.Util;
using CDef = Com.Pelvitia.Bspf.Lib.Persistence.CDef;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.HtmlApp
{
    public class HtmlAppDeleteContentActionProcessor : AbsHtmlAppActionProcessor
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(HtmlAppDeleteContentActionProcessor));

        public const string RESULT_STATUS_SUCCESS = "success";
        public const string RESULT_STATUS_NODATA = "nodata";
        public override string Name
        {
            get { return "deleteContents"; }
        }

        public override bool IsAsync
        {
            get
            {
                return true;
            }
        }

        public override async Task<IActionResponse> ExecuteAsync(string callbackId, string args) 
        {
            var option = PluginUtil.ParseCommandOption<HtmlAppDeleteContentsArgs>(args);
            // The log is written before the arguments are checked, so a request rejected as
            // invalid still leaves an operation log entry.
            this.InsertOperationLog(this.Context, this.GetContentOfApplication(option));

            if (option.Argument == null || (string.IsNullOrWhiteSpace(option.Argument.ContentCodeId) && string.IsNullOrWhiteSpace(option.Argument.ContentCodeId)))
            {
                return new BasicActionResponse<object>(option)
                {
                    Status = new ActionResponseStatus
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_INVALID_PARAMS,
                        Message = "Invalid Parameters."
                    }
                };
            }

            return await this.Delete(option);

        }

        /// <summary>
        /// The JSON key "contentIdCode" fills ContentCodeId, which Delete reads either as a numeric
        /// id or as a content code.
        /// </summary>
        [DataContract]
        internal class HtmlAppDeleteContentsArgs
        {
            [DataMember(Name = "contentIdCode")]
            public string ContentCodeId { get; set; }
        }

        [DataContract]
        internal class DeleteContents
        {
            [DataMember(Name = "status")]
            public string Status { get; set; }
        }





        private async Task<IActionResponse> Delete(BasicActionArgument<HtmlAppDeleteContentsArgs> aa)
        {
            var contentCacheManager = Context.PersistenceManager.ContentCacheManager;
            var deleteContents = new List<Content>();
            // A value that parses as a 32-bit int, such as "123", becomes a UUID via ContentUtil
            // before lookup. Anything else, such as "abc" or "99999999999" (which overflows int),
            // is looked up as a content code.
            if (isNumeric(aa.Argument.ContentCodeId))
            {
                var uuid = ContentUtil.GetUuidOfContent(aa.Argument.ContentCodeId);
                Content delContent = contentCacheManager.GetContent(uuid, Context.LoginInfo, Context.Server.Id);
                if (delContent != null)
                {
                    deleteContents.Add(delContent);
                }
            }
            else
            {
                Content delContent = contentCacheManager.GetByCode(aa.Argument.ContentCodeId, Context.LoginInfo, Context.Server.Id);
                if (delContent != null)
                {
                    deleteContents.Add(delContent);
                }
            }

            // Reached when the cache lookup returns null for either kind of identifier.
            if (deleteContents.Count == 0)
            {
                return new BasicActionResponse<object>((IActionArgument)aa)
                {
                    Status = new ActionResponseStatus
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_NOT_FOUND,
                        Message = "Not found."
                    }
                };
            }

            // The list holds at most one item here. The deletions run together and are awaited
            // with WhenAll, so a failed deletion's exception leaves this method instead of
            // becoming a status response.
            List<Task> delTasks = new List<Task>(deleteContents.Count);
            foreach (var deleteContent in deleteContents)
            {
                delTasks.Add(Context.ContentFileSystemManager.Delete(deleteContent, Context.LoginInfo));
            }
            await Task.WhenAll(delTasks);

            var res = new HtmlAppActionResponse<DeleteContents>(aa);
            res.Result = new DeleteContents
            {
                Status = RESULT_STATUS_SUCCESS
            };

            return res;
        }

        /// <summary>
        /// int.TryParse also accepts surrounding whitespace and a sign, so " -5 " counts as
        /// numeric, while null or empty input returns false.
        /// </summary>
        private bool isNumeric(string s)
        {
            int v;
            return int.TryParse(s, out v);
        }

        /// <summary>
        /// A message is logged at info level only when LogEntityUtil returns a log entity. A null
        /// content is passed through unchanged and shows as "N/A" for both name and UUID.
        /// </summary>
        protected virtual void InsertOperationLog(IBspfContext context, Content content)
        {
            var operationLog = LogEntityUtil.InsertOperationLogFromContent(content
                                                                         , this.Context
                                                                         , CDef.UserOperationType.ContentDeletepApi
                                                      );
            if (null != operationLog)
            {
                var contentName = null != content ? content.ContentName : "N/A";
                var contentId = null != content ? content.ContentUuid : "N/A";
                Logger.InfoFormat("Insert operation log (ID: {0}, OP: {1}, Page: {2}, UUID: {3}, Name: {4})"
                    , operationLog.Id, operationLog.OperationCodeAlias, operationLog.TargetTypeAlias, contentId, contentName);
            }
        }
    }
}
