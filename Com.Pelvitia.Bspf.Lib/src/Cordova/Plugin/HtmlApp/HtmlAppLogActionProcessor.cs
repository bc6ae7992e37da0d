/*
 * Records a log message sent by an HTML app. Execute parses the arguments into HtmlAppLogArgs and
 * runs Validate. On success it builds an HtmlAppLog entity, fills in context information and, when
 * the calling application's content can be resolved, that content's fields. It then registers the
 * entity through HtmlAppLogManager and returns the entity's Id as the result. A validation failure
 * returns early with a parameter-error response, so nothing is stored for it.
 */
using System;
using System.Runtime.Serialization;
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity.Log;
using Com.Pelvitia.Bspf.Lib.Util;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.HtmlApp
{
    /// <summary>
    /// ログメッセ―ジ受け取りプロセッサ．
    /// </summary>
    public class HtmlAppLogActionProcessor : AbsHtmlAppActionProcessor
    {
        /// <summary>
        /// ログメッセージのリクエスト引数．
        /// </summary>
        [DataContract]
        internal class HtmlAppLogArgs
        {
            /// <summary>
            /// メッセージ文字列．
            /// </summary>
            [DataMember(Name = "message")]
            public string LogMessage { get; set; }

            /// <summary>
            /// メッセージ文字列についてる Category ．
            /// </summary>
            [DataMember(Name = "category")]
            public string LogCategory { get; set; }

            /// <summary>
            /// オーナーアプリのキー．
            /// </summary>
            [DataMember(Name = "appKey")]
            public string AppKey { get; set; }
        }

        public override string Name
        {
            get { return "log"; }
        }

        /// <summary>
        /// Runs synchronously, so Execute is overridden here and the base ExecuteAsync returns null
        /// for this processor.
        /// </summary>
        public override bool IsAsync
        {
            get { return false; }
        }

        public override IActionResponse Execute(string callbackId, string args)
        {
            // ActionArgument の解析
            var actionArgument = PluginUtil.ParseCommandOption<HtmlAppLogArgs>(args);

            // 直ちにバリデート
            var response = Validate(actionArgument);
            // A non-null response from Validate is an error reply, and returning it here keeps
            // invalid messages out of storage.
            if (response != null)
            {
                return response;
            }

            // エンティティを作る
            var log = new HtmlAppLog
            {
                LogMessage = actionArgument.Argument.LogMessage,
                LogCategoryName = actionArgument.Argument.LogCategory,
                AppKey = actionArgument.Argument.AppKey,
            };

            // ログ情報をセット
            LogEntityUtil.ApplyContextInfoTo(log, Context, null, null);

            // The content lookup may yield null, and then the content-related fields of the log
            // stay unset.
            var content = GetContentOfApplication(actionArgument);
            if (content != null)
            {
                log.ContentName = content.ContentName;
                log.ContentUuid = content.ContentUuid;
                log.ContentCode = content.Code;
                // The CMS-side id is derived from the content UUID rather than copied from the
                // content object.
                log.ContentIdInCms = ContentUtil.GetIdInCms(content.ContentUuid);
                log.Query = content.Query;
                log.FakeCode = content.FakeCode;
            }
            // ログ登録
            IHtmlAppLogManager manager = Context.PersistenceManager.HtmlAppLogManager;
            // The result below reads log.Id after this call, so the caller receives whatever id
            // the entity holds once registration returns.
            manager.Register(log);

            // 結果を作る
            var result = new HtmlAppActionResponse<int>(actionArgument)
            {
                Result = log.Id,
            };
            return result;
        }

        /// <summary>
        /// ログメッセージのバリデーション．
        /// </summary>
        /// <param name="aa"></param>
        /// <returns></returns>
        private IActionResponse Validate(BasicActionArgument<HtmlAppLogArgs> aa)
        {
            // Checks run in order and the first failure wins, so a request missing both AppKey and
            // message reports only the AppKey error. The parsed Argument is dereferenced directly.
            var a = aa.Argument;
            if (String.IsNullOrEmpty(a.AppKey))
            {
                return new HtmlAppActionResponse<string>(aa)
                {
                    Status = new ActionResponseStatus
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_HTMLAPP_PARAM_ERROR,
                        Message = "AppKey is required.",
                    },
                };
            }
            if (String.IsNullOrEmpty(a.LogMessage))
            {
                return new HtmlAppActionResponse<string>(aa)
                {
                    Status = new ActionResponseStatus
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_HTMLAPP_PARAM_ERROR,
                        Message = "Message is required.",
                    },
                };
            }
            // Length is counted in UTF-16 chars: 1024 passes and 1025 is rejected.
            if (a.LogMessage.Length > 1024)
            {
                return new HtmlAppActionResponse<string>(aa)
                {
                    Status = new ActionResponseStatus
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_HTMLAPP_PARAM_ERROR,
                        Message = "Message must be less equal than 1024 chars.",
                    },
                };
            }
            // Rejects once the stored count for the current server id reaches 1000; with 999 rows
            // stored, the message is accepted and becomes the 1000th. Every failure uses the same
            // parameter-error code and differs only in Message.
            if (Context.PersistenceManager.HtmlAppLogManager.Count(Context.Server.Id) >= 1000)
            {
                return new HtmlAppActionResponse<string>(aa)
                {
                    Status = new ActionResponseStatus
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_HTMLAPP_PARAM_ERROR,
                        Message = "Message record count is full.",
                    },
                };
            }
            // Null signals that all checks passed.
            return null;
        }
    }
}
