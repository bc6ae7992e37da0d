/*
 * Handles the asynchronous "openContent" action. It checks that a content matching the given code
 * exists, first in the local content cache and, if it is not there and the app is online, on the
 * CMS server; it then asks the service to open that content. A numeric code is looked up through
 * the UUID built from it, and any other code is looked up by code. A missing content gives not
 * found, CMS errors give a server error, and on success an empty OpenContent result follows the
 * open message.
 */
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Util;
using log4net;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.HtmlApp
{
    public class HtmlAppOpenContentActionProcessor : AbsHtmlAppActionProcessor, IActionProcessor
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(HtmlAppOpenContentActionProcessor));

        public override string Name
        {
            get
            {
                return "openContent";
            }
        }

        public override bool IsAsync
        {
            get { return true; }
        }

        public override async Task<IActionResponse> ExecuteAsync(string callbackId, string args)
        {
            BasicActionArgument<HtmlAppOpenContentArgs> aa = PluginUtil.ParseCommandOption<HtmlAppOpenContentArgs>(args);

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
            // Set by the cache lookup or by the server lookup; the response depends only on this
            // flag.
            bool bIsExist = false;

            // For example, "123" is looked up through the UUID that ContentUtil derives from it,
            // while "ABC" goes through GetByCode; both lookups are scoped to the current login and
            // server.
            if (IsNumeric(aa.Argument.ContentIdCode))
            {
                if (null != Context.PersistenceManager.ContentCacheManager.GetContent(ContentUtil.GetUuidOfContent(aa.Argument.ContentIdCode), Context.LoginInfo, Context.Server.Id))
                {
                    bIsExist = true;
                }
            }
            else
            {
                if (null != Context.PersistenceManager.ContentCacheManager.GetByCode(aa.Argument.ContentIdCode, Context.LoginInfo, Context.Server.Id))
                {
                    bIsExist = true;
                }
            }
            
            // The server is asked only when the cache has no entry; offline with nothing cached
            // falls through to not found.
            if (bIsExist == false && Context.IsOnline)
            {
                try
                {
                    var result = await Context.CreateCmsInterface(Context.Server).GetContents(Context.LoginInfo, aa.Argument.ContentIdCode, null, null);
                    // Only the first error is reported, formatted as code:message.
                    if (result.Errors != null && 0 < result.Errors.Count)
                    {
                        return new BasicActionResponse<object>(aa)
                        {
                            Status = new ActionResponseStatus()
                            {
                                Code = ActionResponseStatusCode.STATUS_CODE_FAILED_SERVER_ERROR,
                                Message = string.Format("{0}:{1}", result.Errors[0].Code, result.Errors[0].Message),
                            },
                        };
                    }
                    // Existence is decided by the result's Count, not by inspecting the returned
                    // contents.
                    if (result.Count > 0)
                    {
                        bIsExist = true;
                    }
                }
                catch (BspfWebException bsew)
                {
                    // A web failure during the lookup becomes a server error carrying the
                    // exception message.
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

            if (bIsExist == false)
            {
                return new BasicActionResponse<object>(aa)
                {
                    Status = new ActionResponseStatus()
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_NOT_FOUND,
                        Message = "Not found."
                    },
                };
            }

            // The original contentIdCode, numeric or not, is passed with the open message; the
            // message is sent only after existence is confirmed.
            Context.Service.SendBspfMessage(new BspfMessageArgs(Context, BspfMessageArgs.MSG_OPEN_CONTENT, aa.Argument.ContentIdCode));
            HtmlAppActionResponse<OpenContent> response = new HtmlAppActionResponse<OpenContent>(aa)
            {
                Result = new OpenContent()
            };

            return response;
        }

        /// <summary>
        /// True only for strings int.TryParse accepts, so a value beyond the Int32 range, such as
        /// "99999999999", counts as a code rather than a number.
        /// </summary>
        private bool IsNumeric(string s)
        {
            int retNum; 
            return int.TryParse(s, out retNum);
        }
        #region メッセージボディ

        /// <summary>
        /// 引数
        /// </summary>
        [DataContract]
        public class HtmlAppOpenContentArgs
        {
            /// <summary>
            /// ContentID(コンテンツID)
            /// </summary>
            [DataMember(Name = "contentIdCode")]
            public string ContentIdCode { get; set; }
        }

        /// <summary>
        /// Empty success payload; the caller learns success from the response status alone.
        /// </summary>
        [DataContract]
        public class OpenContent
        {
        }

        #endregion
    }
}
