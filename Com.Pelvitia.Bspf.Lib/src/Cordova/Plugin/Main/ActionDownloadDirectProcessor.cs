/*
 * Downloads the content at a requested URL to a local file and opens it, either in the web view's
 * internal viewer or with an external application. ExecuteAsync validates the arguments, awaits
 * DownloadUrlContent, then picks the viewer from the caller's flag and from the file's URI.
 * DownloadUrlContent sends the session id as a cookie, keeps the loading indicator visible while
 * FileDownloadLogic runs, and chooses the storage location from the secure flag. Any path that
 * neither presents the file nor launches an app ends in a "not supported" response.
 */
using log4net;
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Logic;
using Com.Pelvitia.Bspf.Lib.Util;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Com.Pelvitia.Bspf.Lib.Dto;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Main
{
    /// <summary>
    ///     Actionクラスの実装. 対象のContentを直接ダウンロードして開く動作を実現する.
    /// </summary>
    public class ActionDownloadDirectProcessor : AbsActionProcessor
    {
        /// <summary>
        ///     actionの名称.
        /// </summary>
        public override string Name
        {
            get { return "downloadDirect"; }
        }

        /// <summary>
        /// 非同期の処理の場合は、追加の情報で上書きする.
        /// </summary>
        public override async Task<IActionResponse> ExecuteAsync(string callbackId, string args)
        {
            var reqArgs = PluginUtil.ParseCommandOption<DownloadDirectArgument>(args);
            var arg = reqArgs.Argument;
            // A missing argument object or an empty url stops here with an invalid-params status,
            // before any cookie, download or loading indicator is set up.
            if (arg == null || string.IsNullOrEmpty(arg.Url))
            {
                return new BasicActionResponse<object>(reqArgs)
                {
                    Status = new ActionResponseStatus
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_INVALID_PARAMS,
                        Message = "url is required."
                    }
                };
            }
            string url = arg.Url;
            string contentType = arg.ContentType;
            // Exceptions from the download are not caught in this method, so they leave
            // ExecuteAsync instead of producing a status response.
            FileInfo file = await DownloadUrlContent(arg.SessionId, url, arg.IsSecure, arg.FileName);
            // The local path is turned into a file URI so the viewer support checks and
            // OpenInternalViewer can work on it.
            Uri uri = new Uri(file.FullName);

            // The internal viewer is tried when the caller asks for it or when the file type is
            // supported by the internal document viewer or media player; in every other case the
            // file goes to an external app.
            if (arg.IsInternalViewer || ContentUtil.IsInternalDocViewerSupported(uri) || ContentUtil.IsInternalMediaPlayerSupported(uri))
            {
                var isPresented = Context.WebViewManager.OpenInternalViewer(uri.ToString());
                // If the internal viewer does not present the file, control falls through to the
                // "not supported" response; the external app is not tried in that case.
                if (isPresented)
                {
                    return new BasicActionResponse<int>(reqArgs)
                    {
                        Result = 0
                    };
                }
            }
            else
            {
                // Any exception from launching is swallowed here, so the method answers with the
                // "not supported" status below instead of throwing.
                try
                {
                    //外部アプリで開く
                    var process = LaunchUtil.Execute(file);
                    // The result is the launched process id, or 0 when LaunchUtil returns no
                    // process object.
                    return new BasicActionResponse<int>(reqArgs)
                    {
                        Result = process == null ? 0 : process.Id
                    };
                }
                catch (Exception)
                {
                    // ignore.
                }
            }
            
            // Reached when the internal viewer declined the file or the external launch threw.
            return new BasicActionResponse<object>(reqArgs) {
                Status = new ActionResponseStatus{
                    Code = ActionResponseStatusCode.STATUS_CODE_FAILED_NOT_SUPPORTED,
                    Message = "This is not supported."
                }
            };
        }

        /// <summary>
        ///     URLのコンテンツを直接ダウンロードして保存する.
        /// </summary>
        /// <param name="sid">セッションID.</param>
        /// <param name="url">URL</param>
        /// <param name="isPrivate"><c>true</c>の場合は保護キャッシュに保存する.</param>
        /// <param name="fileName">保存時に使用するファイル名.</param>
        /// <returns>
        ///     URLのコンテンツを直接ダウンロードして保存したファイル.
        /// </returns>
        protected virtual async Task<FileInfo> DownloadUrlContent(string sid, string url, bool isPrivate, string fileName)
        {
            // Each download gets its own cookie container; a given session id is sent as the
            // "_session_id" cookie scoped to the target URL, and new Uri(url) throws
            // UriFormatException for a url that cannot be parsed.
            var cookies = new CookieContainer();
            if (!string.IsNullOrEmpty(sid))
            {
                cookies.Add(new Uri(url), new Cookie("_session_id", sid));
            }
            try
            {
                // The indicator is shown before the download starts, and the finally block hides
                // it again whether the download returns or throws.
                await Context.WebViewManager.ShowLoading(true);
                if (isPrivate)
                {
                    // Secure downloads go to the archive cache for not-saved contents of the
                    // current user and server, so LoginInfo and Server must be set when the secure
                    // flag is true.
                    int userId = Context.LoginInfo.UserId;
                    int serverId = Context.Server.Id;
                    var logic = new FileDownloadLogic(Context);
                    logic.CookieContainer = cookies;
                    logic.FileName = fileName;

                    var file = await logic.Download(url, Context.Settings.GetPathOfArchiveCacheForNotSavedContents(userId, serverId));
                    return file;
                }
                else
                {
                    var logic = new FileDownloadLogic(Context);
                    logic.CookieContainer = cookies;
                    logic.FileName = fileName;

                    // A null directory is passed, leaving the choice of target folder to
                    // FileDownloadLogic.
                    var file = await logic.Download(url, (DirectoryInfo)null);
                    return file;
                }
            }
            finally
            {
                // This call is not awaited, so the method can return its file before the indicator
                // has finished hiding.
                Context.WebViewManager.ShowLoading(false);
            }
        }

        /// <summary>
        ///     Actionに渡される引数.
        /// </summary>
        [DataContract]
        internal class DownloadDirectArgument
        {
            /// <summary>
            ///     URL文字列.
            /// </summary>
            [DataMember(Name = "url")]
            public string Url { get; set; }
            /// <summary>
            ///     ContentのType.
            /// </summary>
            [DataMember(Name = "contentType")]
            public string ContentType { get; set; }
            /// <summary>
            ///     WebBridgeセッションID(BSF編集元サーバから受け取っている場合).
            /// </summary>
            [DataMember(Name = "sessionId")]
            public string SessionId { get; set; }
            /// <summary>
            ///     ファイルの保存時に使用するファイル名.
            /// </summary>
            [DataMember(Name = "fileName")]
            public string FileName { get; set; }
            /// <summary>
            ///     保護キャッシュ格納フラグ.
            /// </summary>
            [DataMember(Name = "secure")]
            public bool IsSecure { get; set; }

            /// <summary>
            ///     内蔵の閲覧ビュワーで開くか.
            /// </summary>
            [DataMember(Name = "internalViewer")]
            public bool IsInternalViewer { get; set; }
        }
    }
}
