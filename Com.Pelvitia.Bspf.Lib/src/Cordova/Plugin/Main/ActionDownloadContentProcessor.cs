/*
 * Handles the "downloadContent" plugin action: it parses the JSON arguments, refreshes the top
 * page or the new-arrival list directly, and otherwise resolves a content or folder UUID. That
 * UUID is either downloaded at once or put in the batch download queue. Failures are turned into
 * response statuses rather than thrown. Where the response reports a failure, ChildCode tells the
 * caller whether a locally cached copy still exists. Immediate downloads run through
 * RealtimeDownloadStateManager, which is also what ExecuteAsync checks to reject a second request
 * for a UUID already in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Logic;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Util;
using log4net;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Main
{
    public class ActionDownloadContentProcessor : AbsActionProcessor
    {
        /// <summary>
        /// ChildCode values reported on failure: 1 when a cached copy of the content was found
        /// locally, 0 when none was found.
        /// </summary>
        public const int CHILD_CODE_CACHE_EXISTS = 1;
        public const int CHILD_CODE_CACHE_NOT_EXISTS = 0;

        /// <summary>
        /// Argument shape read from the JSON args; each DataMember name maps a JSON key onto the
        /// matching property.
        /// </summary>
        [DataContract]
        internal class DownloadContentArgument
        {
            [DataMember(Name = "contentId")]
            public string ContentId { get; set; }
            [DataMember(Name = "type")]
            public string Type { get; set; }
            [DataMember(Name = "silent")]
            public bool Silent { get; set; }
            [DataMember(Name = "selfOnly")]
            public bool SelfOnly { get; set; }
            [DataMember(Name = "immediately")]
            public bool Immediately { get; set; }
        }

        public override string Name
        {
            get
            {
                return "downloadContent";
            }
        }

        /// <summary>
        /// Requests are checked in this order: missing contentId, then the two special list types,
        /// then a download already in progress, then immediate download versus queueing.
        /// </summary>
        public async override Task<IActionResponse> ExecuteAsync(string callbackId, string args)
        {
            var parsed = PluginUtil.ParseCommandOption<DownloadContentArgument>(args);

            if (parsed.Argument == null || string.IsNullOrEmpty(parsed.Argument.ContentId))
            {
                return new BasicActionResponse<object>(parsed)
                {
                    Status = new ActionResponseStatus
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_INVALID_PARAMS,
                        Message = "contentId is required."
                    }
                };
            }

            var contentId = parsed.Argument.ContentId;
            // An unknown or missing type string gives null here, so it falls back to Binary below.
            var ctype = ContentType.CodeOf(parsed.Argument.Type);

            if (ctype == null)
            {
                // Not specified type.
                ctype = ContentType.Binary;
            }

            // Only the top page and new-arrival list are handled inside this try; they return
            // without ever computing a UUID.
            try
            {
                if (ctype == ContentType.TopPage)
                {
                    return await DownloadTopPage(parsed);
                }
                else if (ctype == ContentType.NewArrivalList)
                {
                    return await DownloadNewArrivalList(parsed);
                }
            }
            catch (Exception ex)
            {
                Logger.Info("Downloading content '" + ctype.Code + "' is failed." + Environment.NewLine + ex.StackTrace);
                return new BasicActionResponse<Content>(parsed, ex)
                {
                    Status = new ActionResponseStatus
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_SERVER_ERROR,
                        Message = ex.Message
                    }
                };
            }

            // Folders and other content use different UUID derivations, so the type decides which
            // form is checked and downloaded.
            var uuid = ctype == ContentType.Folder
                ? ContentUtil.GetUuidOfFolder(contentId)
                : ContentUtil.GetUuidOfContent(contentId);

            // A second request for a UUID that is still downloading is refused with a precondition
            // failure instead of starting a parallel download.
            if (Context.PersistenceManager.RealtimeDownloadStateManager.IsDownloading(uuid))
            {
                return new BasicActionResponse<object>(parsed)
                {
                    Status = new ActionResponseStatus
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_PRECONDITION_FAILED,
                        Message = "Already downlading."
                    }
                };
            }

            if (parsed.Argument.Immediately)
            {
                Logger.Info("Start downloading content. Uuid is '" + uuid + "'.");
                return await ExecuteImmediately(parsed, ctype, uuid);
            }

            Logger.Info("Queue the downloading content. Uuid is '" + uuid + "'.");
            return await Queue(parsed, ctype, uuid);
        }

        /// <summary>
        /// The top page is updated first, then the message JSON. The message JSON step is
        /// best-effort: if it fails, the top page's record id is still returned.
        /// </summary>
        async private Task<IActionResponse> DownloadTopPage(BasicActionArgument<DownloadContentArgument> aa)
        {
            var topLogic = new TopPageLogic( Context );

            try
            {
                var dbc = await topLogic.UpdateTopPage();

                try
                {
                    await topLogic.UpdateMessageJson();
                }
                catch (Exception ex)
                {
                    Logger.Info("MessageJson downloading failure. But ignore.", ex);
                }

                return new BasicActionResponse<int>(aa)
                {
                    Result = dbc.Id
                };
            }
            catch (Exception ex)
            {
                // On failure the local cache is checked so the caller can fall back to a stored
                // top page.
                var contentCache = Context.PersistenceManager.ContentCacheManager.GetTopPage(Context.Server, Context.LoginInfo);

                Logger.Info("TopPage downloading failure. Local cache " + (contentCache == null ? " does not exists." : "exists."), ex);

                // A BspfWebException passes its HTTP-style status through unchanged; for example,
                // a 404 becomes response code 404. Any other exception is reported as 500.
                int statusCode = (ex is BspfWebException) ? ((BspfWebException)ex).StatusCode : 500;

                return new BasicActionResponse<int>(aa)
                {
                    Status = new ActionResponseStatus
                    {
                        Code = (ActionResponseStatusCode)statusCode,
                        ChildCode = contentCache == null ? ActionDownloadContentProcessor.CHILD_CODE_CACHE_NOT_EXISTS : ActionDownloadContentProcessor.CHILD_CODE_CACHE_EXISTS
                    }
                };
            }
        }

        /// <summary>
        /// Same pattern as DownloadTopPage without the message JSON step; the cache fallback lookup
        /// here is keyed by user id and server id.
        /// </summary>
        async private Task<IActionResponse> DownloadNewArrivalList(BasicActionArgument<DownloadContentArgument> aa)
        {
            var topLogic = new TopPageLogic(Context);

            try
            {
                var dbc = await topLogic.UpdateNewArrivalList();

                return new BasicActionResponse<int>(aa)
                {
                    Result = dbc.Id
                };
            }
            catch (Exception ex)
            {
                var contentCache = Context.PersistenceManager.ContentCacheManager.GetNewArrivalList(
                    Context.LoginInfo.UserId, Context.Server.Id);

                Logger.Info("NewArrivalList downloading failure. Local cache " + (contentCache == null ? " does not exists." : "exists."), ex);

                int statusCode = (ex is BspfWebException) ? ((BspfWebException)ex).StatusCode : 500;

                return new BasicActionResponse<int>(aa)
                {
                    Status = new ActionResponseStatus
                    {
                        Code = (ActionResponseStatusCode)statusCode,
                        ChildCode = contentCache == null ? ActionDownloadContentProcessor.CHILD_CODE_CACHE_NOT_EXISTS : ActionDownloadContentProcessor.CHILD_CODE_CACHE_EXISTS
                    }
                };
            }
        }


        /// <summary>
        /// Registers the UUID with the batch download logic's duplicate check. On success the
        /// response carries the queue record id; a null record is reported as a server error. The
        /// ctype parameter is not read here.
        /// </summary>
        async private Task<IActionResponse> Queue(BasicActionArgument<DownloadContentArgument> aa, ContentType ctype, string uuid)
        {
            var record = await new BatchDownloadLogic(Context)
                .RegisterWithDuplicatedCheck(Context, uuid, null, null, null, true);

            if (record == null)
            {
                return new BasicActionResponse<int>(aa)
                {
                    Status = new ActionResponseStatus
                    {
                        Code = ActionResponseStatusCode.STATUS_CODE_FAILED_SERVER_ERROR
                    }
                };
            }

            Logger.Info("Queue record id is " + record.Id + ".");

            return new BasicActionResponse<int>(aa)
            {
                Result = record.Id
            };
        }

        /// <summary>
        /// Downloads one item now and returns the saved Content when the download task yields one.
        /// A folder without SelfOnly is redirected to Queue instead.
        /// </summary>
        async private Task<IActionResponse> ExecuteImmediately(BasicActionArgument<DownloadContentArgument> aa, ContentType ctype, string uuid)
        {
            Task downloading = null;
            var silent = aa.Argument.Silent; // not used

            // The currently available cached copy, or null, is taken before downloading. It is
            // handed to the save logic and later decides the ChildCode of a web failure.
            var dbc = Context.PersistenceManager.ContentCacheManager.SearchFromAvailable(
                new Content() { ContentUuid = uuid },
                Context.LoginInfo,
                Context.Server.Id
            ).FirstOrDefault();

            // The completion log entry is written only when the save produced a new, non-null
            // Content object that is not download-restricted. Returning the same cached instance
            // or null logs nothing.
            Func<Task<Content>> DownloadContent = async () =>
            {
                var ret = await new ContentSaveLogic(Context).Execute(uuid, Context.LoginInfo, dbc, false);

                if (ret != dbc && ret != null && !ret.IsDownloadRestricted)
                {
                    Lib.Util.LogEntityUtil.InsertOperationLogFromContent(ret, Context, UserOperationType.ContentDownloadComplete);
                }

                return ret;
            };


            if (ctype == ContentType.Folder)
            {
                var selfOnly = aa.Argument.SelfOnly;

                // SelfOnly:
                //  * false: Queue to download all children
                //  * true:  Download only folder itself
                if (selfOnly)
                {
                    // A folder saved on its own bypasses the download-state tracking used for
                    // other content, and no login info or cached copy is passed.
                    downloading = new ContentSaveLogic(Context).Execute(uuid, null, null, false);
                }
                else
                {
                    return await Queue(aa, ctype, uuid);
                }
            }
            else
            {
                var rdsm = Context.PersistenceManager.RealtimeDownloadStateManager;
                // The state object is created for this UUID and wraps the download, which lets
                // IsDownloading in ExecuteAsync see it while it runs.
                var alreadyDownloading = rdsm.CreateFrom(uuid);
                downloading = rdsm.ExecuteWithDownloadState(alreadyDownloading, DownloadContent);
            }

            try
            {
                await downloading;

                Logger.Info("Downloading content '" + uuid + "' has done.");

                // Only a task that carries a Content result returns that content; any other
                // awaited task gets a response with no result.
                if (downloading is Task<Content>)
                {
                    // Reading Result is safe here because the task has already been awaited to
                    // completion.
                    var content = ((Task<Content>)downloading).Result;

                    return new BasicActionResponse<Content>(aa)
                    {
                        Result = content
                    };
                }

                return new BasicActionResponse<object>(aa);
            }
            catch (BspfWebException ex)
            {
                Logger.Warn("Downloading content '" + uuid + "' is failed.", ex);

                return new BasicActionResponse<Content>(aa, ex)
                {
                    Status = new ActionResponseStatus
                    {
                        Code = (ActionResponseStatusCode)ex.StatusCode,
                        Message = ex.Message,
                        ChildCode = dbc == null ? ActionDownloadContentProcessor.CHILD_CODE_CACHE_NOT_EXISTS : ActionDownloadContentProcessor.CHILD_CODE_CACHE_EXISTS
                    }
                };
            }
            catch (Exception ex)
            {
                // For other failures the cache is queried again, since a partial run may have
                // changed what is stored since the first lookup.
                var latest = Context.PersistenceManager.ContentCacheManager.SearchFromAvailable(
                    new Content() { ContentUuid = uuid },
                    Context.LoginInfo,
                    Context.Server.Id
                ).FirstOrDefault();

                Logger.Warn("Downloading content '" + uuid + "' is failed.", ex);

                // This nested initializer edits the Status already held by the response instead of
                // replacing it, so only ChildCode is added on top of what the constructor set from
                // the exception.
                return new BasicActionResponse<Content>(aa, ex)
                {
                    Status =
                    {
                        ChildCode = latest == null ? ActionDownloadContentProcessor.CHILD_CODE_CACHE_NOT_EXISTS : ActionDownloadContentProcessor.CHILD_CODE_CACHE_EXISTS
                    }
                };
            }
        }

        private static readonly ILog Logger = LogManager.GetLogger(typeof(ActionDownloadContentProcessor));
    }
}
