/*
 * Handles the "moveTo" plugin action. It parses a JSON argument, picks a destination from the type
 * string or its parsed ContentType, and navigates the web view there. ExecuteAsync checks the
 * input and the web view manager, then ProcessArguments sends the request to one of five targets:
 * a URL load, a native application launch, the top page, a folder or a content item. The folder
 * and content handlers read the local content cache first and, when online, may download from the
 * server, showing a loading indicator meanwhile and checking IsCancelled afterwards. Sub-handlers
 * return null on success so ProcessArguments answers with a plain success response; failures come
 * back as responses carrying status codes, and exceptions that escape are mapped to codes in
 * ExecuteAsync.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Net.Http;
using System.IO;
using System.Net;

using Newtonsoft.Json;
using log4net;

using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Logic;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Util;
using Com.Velvitia.Lib.Common.Util;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Main {
    public class ActionMoveToProcessor : AbsActionProcessor {

        public const String ActionName = "moveTo";
        public override String Name { get { return ActionName; } }
        public override bool IsMultiProcessable { get { return false; } }

        /// <summary>
        /// Parsing runs before the try block, so an exception thrown by ParseCommandOption is not
        /// turned into a response here; everything after it is. A null Argument yields an
        /// invalid-params status, while a missing WebViewManager is reported as a server error.
        /// </summary>
        public override async Task<IActionResponse> ExecuteAsync(String callbackId, String args) {
            BasicActionArgument<MoveToArgument> arg = PluginUtil.ParseCommandOption<MoveToArgument>(args);
            try {
                MoveToArgument moveToArg = arg.Argument;
                if (moveToArg == null) {
                    return new BasicActionResponse<Object>(arg) {
                        Status = new ActionResponseStatus() {
                            Code = ActionResponseStatusCode.STATUS_CODE_FAILED_INVALID_PARAMS
                        }
                    };
                }
                IWebViewManager wm = Plugin.Context.WebViewManager;
                if (wm == null) {
                    return new BasicActionResponse<Object>(arg) {
                        Status = new ActionResponseStatus() {
                            Code = ActionResponseStatusCode.STATUS_CODE_FAILED_SERVER_ERROR
                        }
                    };
                }
                return await ProcessArguments(arg, wm);
            } catch (ArgumentException e) {
                // Exceptions escaping the handlers, including a failed download rethrown by
                // LoadOrDownloadContent, are sorted by type: argument errors become invalid
                // params, HTTP and web errors become bad gateway, and I/O or any other error
                // becomes server error, each carrying the exception message.
                return new BasicActionResponse<Object>(arg) {
                    Status = new ActionResponseStatus() {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_INVALID_PARAMS,
                        Message = e.Message
                    }
                };
            } catch (HttpRequestException e) {
                return new BasicActionResponse<Object>(arg) {
                    Status = new ActionResponseStatus() {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_BAD_GATEWAY,
                        Message = e.Message
                    }
                };
            } catch (WebException e) {
                return new BasicActionResponse<Object>(arg) {
                    Status = new ActionResponseStatus() {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_BAD_GATEWAY,
                        Message = e.Message
                    }
                };
            } catch (IOException e) {
                return new BasicActionResponse<Object>(arg) {
                    Status = new ActionResponseStatus() {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_SERVER_ERROR,
                        Message = e.Message
                    }
                };
            } catch (Exception e) {
                return new BasicActionResponse<Object>(arg) {
                    Status = new ActionResponseStatus() {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_SERVER_ERROR,
                        Message = e.Message
                    }
                };
            }
        }

        /// <summary>
        /// Reads the argument fields once and chooses a single branch. Both the raw type string and
        /// the parsed ctype are tested, so either the literal name or a code that
        /// ContentType.CodeOf recognises selects a branch. Branches are checked in the order url,
        /// application, folder, then everything else, and the first match wins.
        /// </summary>
        protected async Task<IActionResponse> ProcessArguments(BasicActionArgument<MoveToArgument> arg, IWebViewManager wm) {
            MoveToArgument moveToArg = arg.Argument;
            String contentId = moveToArg.ContentId;
            String type = moveToArg.Type;
            String path = moveToArg.Path;
            String prefUrl = moveToArg.Url;
            Boolean newTab = moveToArg.NewTab;

            ContentType ctype = ContentType.CodeOf(type);
            // The whole block is skipped when info logging is off, which avoids building the
            // string.
            if (Logger.IsInfoEnabled) {
                String NL = Environment.NewLine;
                Logger.Info("MoveTo params is {" + NL
                    + " contentId: " + contentId + NL
                    + " type:      " + type + NL
                    + " ctype:     " + ctype + NL
                    + " path:      " + path + NL
                    + " newTab:    " + newTab + NL
                    + " url:       " + prefUrl + NL
                    + "}");
            }

            // TYPE=urlのとき
            if (type == "url" || ctype == ContentType.URLLink) {
                WebPageDto pageDto = new WebPageDto(Context);
                // An empty url falls back to contentId, e.g. contentId "abc" with url "" loads
                // "abc". Only null or empty counts as missing here, so a url of spaces is used as
                // it is, unlike in the application branch.
                pageDto.Url = String.IsNullOrEmpty(prefUrl) ? contentId : prefUrl;
                pageDto.IsNewTab = newTab;
                await wm.MoveTo(pageDto, true);
                return new BasicActionResponse<Object>(arg);
            }

            // TYPE=applicationのとき
            if (type == "application" || ctype == ContentType.ApplicationNative) {
                ApplicationLaunchDto applicationLaunchDto = new ApplicationLaunchDto();
                // Whitespace also counts as blank here: url "   " with contentId "abc" launches
                // "abc". FailureUrl is passed through unchanged.
                applicationLaunchDto.UrlOfLaunch = String.IsNullOrWhiteSpace(prefUrl) ? contentId : prefUrl;
                applicationLaunchDto.UrlOfFailure = moveToArg.FailureUrl;
                await Context.RunApplication(applicationLaunchDto);
                return new BasicActionResponse<Object>(arg);
            }

            // TYPEがfolder or white folderのとき
            if (type == "folder" || ContentType.IsFolder(ctype)) {
                // TOPのとき
                if (ctype == ContentType.TopPage
                    || contentId == "root" // NOTE: 2nd level folder(url)
                    ) {
                    // トップ用処理
                    IActionResponse actionResponse = await ProcessTopPage(arg, wm, contentId, path, prefUrl, newTab);
                    // Within the folder branch, TopPage or a contentId of "root" goes to
                    // ProcessTopPage. A null from it or from ProcessFolder means success and falls
                    // through to the shared success response below.
                    if (actionResponse != null) {
                        return actionResponse;
                    }
                } else {
                    IActionResponse actionResponse = await ProcessFolder(arg, wm, contentId, path, prefUrl, newTab);
                    if (actionResponse != null) {
                        return actionResponse;
                    }
                }
            } else
            // 上記以外のとき
            {
                // Any type that is not url, application or folder, including an unknown or null
                // type, is treated as a content item.
                IActionResponse actionResponse = await ProcessContent(arg, wm, contentId, path, prefUrl, newTab);
                if (actionResponse != null) {
                    return actionResponse;
                }
            }

            // Reached when a handler returned null, which the handlers use to signal success.
            return new BasicActionResponse<Object>(arg);
        }

        /// <summary>
        /// Only the top page load is attempted; contentId, path, url and newTab are ignored. Any
        /// exception from LoadTopPage becomes a not-found status instead of reaching ExecuteAsync's
        /// handlers.
        /// </summary>
        private async Task<IActionResponse> ProcessTopPage(BasicActionArgument<MoveToArgument> arg, IWebViewManager wm, String contentId, String path, String prefUrl, Boolean newTab) {
            try {
                await wm.LoadTopPage(true);
                return null;
            } catch (Exception e) {
                return new BasicActionResponse<Object>(arg) {
                    Status = new ActionResponseStatus() {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_NOT_FOUND,
                        Message = e.Message
                    }
                };
            }
        }

        // フォルダ階層のページ
        protected virtual async Task<IActionResponse> ProcessFolder(BasicActionArgument<MoveToArgument> arg, IWebViewManager wm, String contentId, String path, String prefUrl, Boolean newTab) {
            // An empty contentId is rejected before any cache lookup, whether online or offline,
            // although the message mentions offline.
            if (String.IsNullOrEmpty(contentId)) {
                Logger.Warn("ContentId is empty in in moveTo offline.");
                return new BasicActionResponse<Object>(arg) {
                    Status = new ActionResponseStatus() {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_INVALID_PARAMS,
                        Message = "ContentId is required in offline."
                    }
                };
            }

            // The folder id is converted to a uuid and matched against cached content available
            // for the current login and server; FirstOrDefault leaves content null when nothing
            // matches.
            String uuid = ContentUtil.GetUuidOfFolder(contentId);
            IContentCacheManager cm = Context.PersistenceManager.ContentCacheManager;
            Content content = cm.SearchFromAvailable(new Content() { ContentUuid = uuid }, Context.LoginInfo, Context.Server.Id).FirstOrDefault();

            // Offline, only the cache can serve the folder. A miss is reported as bad gateway,
            // since a server connection would be needed, and a hit is navigated to without any
            // download attempt.
            if (Context.IsOffline) {
                if (content == null) {
                    Logger.Warn("Content uuid '" + uuid + "' has not found in moveTo offline.");
                    return new BasicActionResponse<Object>(arg) {
                        Status = new ActionResponseStatus() {
                            Code = ActionResponseStatusCode.STATUS_CODE_FAILED_BAD_GATEWAY,
                            Message = "Not found in cache, so server connection is required."
                        }
                    };
                }
                WebPageDto offlinePageDto = new WebPageDto(Context);
                offlinePageDto.Content = content;
                offlinePageDto.Path = path;
                offlinePageDto.IsNewTab = newTab;
                await wm.MoveTo(offlinePageDto, true);
                return null;
            }

            try {
                // Online, a download happens only when ContentUtil.IsServerConnectionRequired says
                // so for the cached content; otherwise the cached content is used as it is.
                if (ContentUtil.IsServerConnectionRequired(Context, content, true)) {
                    await wm.ShowLoading(true);
                    // NOTICE: サーバからcontentが取得できて整合性が壊れても、ローカルのcontentは残っている。
                    Context.CreateCmsInterface(null);
                    content = await new ContentSaveLogic(Context).Execute(ContentUtil.GetUuidOfFolder(contentId),
                        Context.LoginInfo, content, false);
                }
            } catch (Exception e) {
                // A failed download is fatal only when there is no cached copy; with one, the
                // warning is logged and the cached content is shown below.
                Logger.Warn("Downloading folder failed. Cache data " + (content == null ? "does not " : "") + "exist.", e);
                if (content == null) {
                    return new BasicActionResponse<Object>(arg, e);
                }
            } finally {
                // The finally block clears the loading indicator on every path out of the try,
                // including the early return from the catch.
                wm.ShowLoading(false);
            }
            // NOTE: ローディング中にsuspend emitされると処理が無音になる件への対応。
            if (IsCancelled) {
                // Checked after loading ends, so a cancellation raised while the indicator was up
                // gets an explicit cancelled status instead of a silent navigation.
                return new BasicActionResponse<Object>(arg) {
                    Status = new ActionResponseStatus() {
                        Code = ActionResponseStatusCode.STAUTS_CODE_FAILED_CANCELLED,
                        Message = "Cancelled."
                    }
                };
            }
            // The page is built from the content object, not from a URL, and path is passed along
            // to the web view manager.
            WebPageDto pageDto = new WebPageDto(Context);
            pageDto.Content = content;
            pageDto.Path = path;
            pageDto.IsNewTab = newTab;
            await wm.MoveTo(pageDto, true);
            return null;
        }

        // content
        protected virtual async Task<IActionResponse> ProcessContent(BasicActionArgument<MoveToArgument> arg, IWebViewManager wm, String contentId, String path, String prefUrl, Boolean newTab) {
            // At least one of contentId and url must be non-blank; whitespace-only values count as
            // blank.
            if (String.IsNullOrWhiteSpace(contentId) && String.IsNullOrWhiteSpace(prefUrl)) {
                Logger.Warn("Both contentId and url are empty.");
                return new BasicActionResponse<Object>(arg) {
                    Status = new ActionResponseStatus() {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_INVALID_PARAMS,
                        Message = "Url is required when contentId is empty.",
                    }
                };
            }

            // With no contentId there is nothing to look up, so the url is loaded directly.
            if (String.IsNullOrWhiteSpace(contentId)) {
                WebPageDto pageDto = new WebPageDto(Context);
                pageDto.Url = prefUrl;
                pageDto.IsNewTab = newTab;
                await wm.MoveTo(pageDto, true);
                // Whatever this yields is returned to ProcessArguments, where null leads to the
                // default success response.
                return await Task.Run(AsyncUtil.GetFunctionNull<IActionResponse>());
            }

            if (String.IsNullOrWhiteSpace(prefUrl) == false) {
                // With both contentId and url, navigation to the url starts first and the content
                // load is started right after it without being awaited. Only the navigation task
                // is awaited, so the response reflects the navigation alone.
                Task task = wm.MoveTo(new WebPageDto(Context) { Url = prefUrl, IsNewTab = newTab }, true);
                LoadOrDownloadContent(contentId);// NOTE: 遷移が先でNS内容取得が後。
                await task;
                return await Task.Run(AsyncUtil.GetFunctionNull<IActionResponse>());
            }

            Content content;
            try {
                // The indicator is shown during the load and cleared in finally even when
                // LoadOrDownloadContent throws. Such an exception is not caught here and reaches
                // ExecuteAsync.
                await wm.ShowLoading(true);
                content = await LoadOrDownloadContent(contentId);
            } finally {
                wm.ShowLoading(false);
            }
            // Cancellation is checked before the null check, so a cancelled request reports
            // cancelled even when nothing was loaded.
            if (IsCancelled) {
                Logger.Warn("Cancelled.");
                // NOTE: 選択前状態にこれで戻る。
                if (content != null && content.IsDownloadRestricted) {
                    // Download-restricted content is deleted from the content file system when the
                    // move is cancelled.
                    await Context.ContentFileSystemManager.Delete(content);
                }
                return new BasicActionResponse<Object>(arg) { Status = new ActionResponseStatus() {
                            Code = ActionResponseStatusCode.STAUTS_CODE_FAILED_CANCELLED,
                            Message = "Cancelled." } };
            }
            // Null means nothing was found in the cache and nothing was downloaded, e.g. a cache
            // miss while offline.
            if (content == null) {
                Logger.Warn("Could not load the content whose uuid is '" + contentId + "'.");
                return new BasicActionResponse<Object>(arg) {
                    Status = new ActionResponseStatus() {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_NOT_FOUND,
                        Message = "Not found."
                    }
                };
            }
            try {
                WebPageDto pageDto = new WebPageDto(Context);
                pageDto.Content = content;
                pageDto.Path = path;
                pageDto.IsNewTab = newTab;
                await wm.MoveTo(pageDto, true);
                return null;
            } catch (BspfException e) {
                // BspfException carries its own status code, which is cast straight to
                // ActionResponseStatusCode; other failures are logged and reported as server
                // error.
                return new BasicActionResponse<Object>(arg) {
                    Status = new ActionResponseStatus() {
                        Code = (ActionResponseStatusCode)(e.StatusCode),
                        Message = e.Message
                    }
                };
            } catch (Exception e) {
                Logger.Error("MoveTo failed.", e);
                return new BasicActionResponse<Object>(arg) {
                    Status = new ActionResponseStatus() {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_SERVER_ERROR,
                        Message = e.Message
                    }
                };
            }
        }

        /// <summary>
        /// Data contract for the JSON argument. Each DataMember name is the key the caller sends,
        /// e.g. "newTab" maps to NewTab and "failureUrl" maps to FailureUrl.
        /// </summary>
        [DataContract]
        protected class MoveToArgument {
            [DataMember(Name = "contentId")]
            public String ContentId { get; set; }
            [DataMember(Name = "type")]
            public String Type { get; set; }
            [DataMember(Name = "path")]
            public String Path { get; set; }
            [DataMember(Name = "url")]
            public String Url { get; set; }
            [DataMember(Name = "newTab")]
            public Boolean NewTab { get; set; }
            [DataMember(Name = "failureUrl")]
            public String FailureUrl { get; set; }
        }
        /// <summary>
        /// Log entries from this class are written under the AbsActionProcessor logger name.
        /// </summary>
        static ILog Logger = LogManager.GetLogger(typeof(AbsActionProcessor));

        /// <summary>
        /// Derives the uuid with GetUuidOfContent, not the folder variant, then looks in the cache
        /// for the current login and server. Online with no cached copy, it downloads through
        /// ContentSaveLogic inside the realtime download state manager, and a failure with no cache
        /// is rethrown to the caller. Online with a cached copy, the cache is returned without
        /// refreshing it. Offline, the cache result is returned as it is, and it may be null.
        /// </summary>
        public virtual async Task<Content> LoadOrDownloadContent(String contentId) {
            String uuid = ContentUtil.GetUuidOfContent(contentId);
            IContentCacheManager cm = Context.PersistenceManager.ContentCacheManager;
            Content c = cm.SearchFromAvailable(new Content() { ContentUuid = uuid }, Context.LoginInfo, Context.Server.Id).FirstOrDefault();

            if (Context.IsOnline)
            {
                if (c == null)
                {
                    // serverから取得を試みる
                    try {
                        Logger.Debug("Load content from server (uuid: " + uuid + ").");
                        c = await Context.PersistenceManager.RealtimeDownloadStateManager.ExecuteWithDownloadState(
                            Context.PersistenceManager.RealtimeDownloadStateManager.CreateFrom(uuid),
                            async () => await new ContentSaveLogic(Context).Execute(uuid,
                                Context.LoginInfo, c, false));
                    } catch (Exception e) {
                        Logger.Warn("Dowanload failure (uuid: " + uuid + "). Cache data " + (c == null ? "does not " : "") + "exist.", e);
                        if (c == null) {
                            // NOTE: MoveToの呼び出し元でハンドリングする
                            throw;
                        }
                        // ダウンロード失敗ならDBデータを使うのでここで何もしない
                    }
                }
                else
                {
                    Logger.Debug("Use content cache that was saved in DB (uuid: " + uuid + ").");
                }
            }

            return c;
        }
    }
}
