/*
 * Launches an external application for a caller-supplied target by passing it to Process.Start.
 * The target is the "uri" argument, falling back to the deprecated "url" argument when "uri" is
 * empty. A missing argument object or an empty target gives an invalid-params status, and an
 * exception from the launch gives a server-error status that carries the exception message.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Main
{
    /// <summary>
    ///     外部アプリを起動するActionの実装.
    /// </summary>
    public class ActionExecExternalAppProcessor : AbsActionProcessor
    {
        /// <summary>
        ///     actionの名称.
        /// </summary>
        public override string Name
        {
            get { return "execExternalApp"; }
        }

        /// <summary>
        ///     非同期の処理かどうか.
        /// </summary>
        public override bool IsAsync
        {
            // Marked asynchronous; only ExecuteAsync is overridden in this class.
            get { return true; }
        }

        /// <summary>
        /// 非同期の処理の場合は、追加の情報で上書きする.
        /// </summary>
        public override async Task<IActionResponse> ExecuteAsync(string callbackId, string args)
        {
            var reqArgs = PluginUtil.ParseCommandOption<ExecExternalAppArgument>(args);
            var arg = reqArgs.Argument;
            // A null argument object fails with invalid params and no message, unlike the
            // empty-target case below.
            if (null == arg)
            {
                return new BasicActionResponse<object>(reqArgs)
                {
                    Status = new ActionResponseStatus
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_INVALID_PARAMS
                    }
                };
            }

            string tar = arg.Target;
            if (string.IsNullOrEmpty(tar))
            {
                return new BasicActionResponse<object>(reqArgs)
                {
                    Status = new ActionResponseStatus
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_INVALID_PARAMS,
                        Message = "uri or url is required."
                    }
                };
            }

            // The whole target string is handed to Process.Start as the file name, with no
            // separate arguments.
            try
            {
                //外部アプリで開く
                var process = Process.Start(tar);
                // When Process.Start returns no process object the result is -1, whereas
                // downloadDirect reports 0 in the same situation.
                return new BasicActionResponse<int>(reqArgs)
                {
                    Result = process == null ? -1 : process.Id
                };
            }
            catch (Exception e)
            {
                // The exception message is returned to the caller unchanged under a server-error
                // code.
                return new BasicActionResponse<object>(reqArgs)
                {
                    Status = new ActionResponseStatus
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_SERVER_ERROR,
                        Message = e.Message
                    }
                };
            }
        }

        /// <summary>
        ///     Actionに渡される引数.
        /// </summary>
        [DataContract]
        protected class ExecExternalAppArgument
        {
            /// <summary>
            ///     URI文字列.
            /// </summary>
            [DataMember(Name = "uri")]
            public string Uri { get; set; }
            /// <summary>
            ///     URI文字列(Deprecated.
            /// </summary>
            [DataMember(Name = "url")]
            public string Url { get; set; }

            /// <summary>
            ///     URI文字列を返す.
            /// </summary>
            public string Target
            {
                get
                {
                    // Example: uri "b.pdf", url "a.pdf" gives "b.pdf"; uri "" or null with url
                    // "a.pdf" gives "a.pdf"; when both are empty the caller sees an empty target
                    // and rejects it.
                    if (!string.IsNullOrEmpty(Uri))
                    {
                        return Uri;
                    }
                    return Url;
                }
            }
        }
    }
}
