/*
 * Runs one queued DownloadState record to completion. PrepareForExecuting first checks that the
 * record has not started and is not already downloading elsewhere, and moves its BatchDownload to
 * Running. Execute then loads the user, the server and any cached content. It refreshes common
 * materials, downloads through a CMS interface, or keeps the cached copy. Top page and root
 * downloads also refresh message.json. Once the record reaches the running stage, ProcessFinished
 * closes and saves it, and UpdateBatchDownload adds it to one of the batch's success or failure
 * counters, finishing the batch and warning the logged-in user when the batch reports itself
 * complete.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence;
using CDef = Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using _Ent = Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity.Log;
using Com.Pelvitia.Bspf.Lib.Resource.Resources;
using Com.Pelvitia.Bspf.Lib.Util;


namespace Com.Pelvitia.Bspf.Lib.Logic
{
    /// <summary>
    /// Works through the Context, CmsInterface and Server members of AbsCmsSessionLogic; the
    /// virtual Create and process methods can be overridden to replace persistence and CMS access.
    /// </summary>
    public class QueuedContentDownloadLogic : AbsCmsSessionLogic
    {

        // ========================================================================
        //
        // Static definitions
        //
        // ========================================================================

        private static readonly ILog Logger = LogManager.GetLogger(typeof(QueuedContentDownloadLogic));


        // ========================================================================
        //
        // Constructors
        //
        // ========================================================================

        public QueuedContentDownloadLogic(IBspfContext c) : base(c)
        {
        }


        // ========================================================================
        //
        // Public functions
        //
        // ========================================================================

        public async Task Execute(DownloadState ds)
        {
            Logger.Info("QueuedContentDownloading start. (" + ds.Id + ", " + ds.ContentUuid + ")");
            // Both start as failure values, so if anything throws, the finally block reports
            // "failed" and records no content.
            bool success = false;
            Content downloadedContent = null;
            // PrepareForExecuting has already closed or cancelled the record when it returns
            // false, or left it untouched, so no bookkeeping is needed here.
            if (!PrepareForExecuting(ds)) {
                return;
            }
            IDownloadStateManager manager = Context.PersistenceManager.DownloadStateManager;
            LoginUserDto login = CreateLoginInfo(ds);
            // A missing user or server finishes the record as failed and counts it in its batch
            // before returning.
            if (login == null) {
                ProcessFinished(ds, manager, false, null);
                return;
            }
            Server server = CreateServerInfo(ds);
            if (server == null) {
                ProcessFinished(ds, manager, false, null);
                return;
            }

            // load cache
            success = false;
            // The cached copy may be null; it supplies the ETag for a conditional download and is
            // the fallback result when nothing newer arrives.
            Content dbContent = Context.PersistenceManager.ContentCacheManager.GetContent(
                ds.ContentUuid, login, server.Id);
            downloadedContent = null;
            try {
                // The record is saved as Running before any network call, so the stored state
                // shows the work in progress while the awaits below are pending.
                ds.DownloadingState = CDef.ProcessState.Running.Code;
                manager.Update(ds);
                if (ContentUtil.IsServerConnectionRequired(Context, dbContent))
                {
                    // Common materials are recognised by a fixed UUID or by their content type and
                    // are refreshed through CommonResourceLogic instead of ProcessDowloading.
                    if (ds.ContentUuid == "f-common_materials" || ds.ContentTypeAsContentType == CDef.ContentType.ServerCommonMaterials)
                    {
                        downloadedContent = await new CommonResourceLogic(
                            this, GetCmsInterface(server, login, ds), login, server).Update();
                    }
                    else
                    {
                        downloadedContent = await ProcessDowloading(
                            ds, server, login, dbContent);

                        // A failure here is only logged, so a broken message.json never turns a
                        // successful top page download into a failure.
                        if (ds.ContentTypeAsContentType == CDef.ContentType.TopPage ||
                            ds.ContentUuid == "f-root")
                        {
                            // update message.json async. ignore error.
                            try
                            {
                                await UpdateMessageJson(
                                    ds, server, login);
                            }
                            catch (Exception e) 
                            { 
                                Logger.Warn("Failed to update message json but ignore.", e);
                            }
                        }
                    }
                }
                else
                {
                    // When no server connection is needed, the cached content is the result and
                    // the record still counts as a success.
                    downloadedContent = dbContent;
                }
                // Reached only after every awaited step has completed, which is what the finally
                // block reports and counts.
                success = true;
            }
            catch (IOException e) 
            {
                // Each handler writes a result reason and the message onto the record and
                // rethrows; the finally block still saves the record with these values. For
                // example, an IOException whose message contains "JSON Format" gives ErrorFormat,
                // while any other IOException gives ErrorIO.
                if (ds != null)
                {
                    if (e.Message != null && e.Message.Contains("JSON Format"))
                    {
                        ds.ResultReasonAsDownloadResult = CDef.DownloadResult.ErrorFormat;
                    }
                    else
                    {
                        ds.ResultReasonAsDownloadResult = CDef.DownloadResult.ErrorIO;
                    }
                    ds.Description = e.Message;
                }
                throw e;
            }
            catch (BspfWebException e) 
            {
                if (ds != null)
                {
                    ds.ResultReasonAsDownloadResult = CDef.DownloadResult.ErrorIO;
                    ds.Description = e.Message;
                }
                throw e;
            }
            catch (Exception e) 
            {
                if (ds != null)
                {
                    ds.ResultReasonAsDownloadResult = CDef.DownloadResult.ErrorIO;
                    ds.Description = e.Message;
                }
                Logger.Warn("Unexpected error has occurred in contentSaveLogic." + e.StackTrace);
                throw e;
            }
            finally
            {
                // Runs after success and after a rethrow alike, so every record that reaches the
                // try block is closed and counted exactly once.
                string result = success ? "done" : "failed";
                Logger.Info("QueuedContentDownloading " + result + ". (" + ds.Id + ", " + ds.ContentUuid + ")");
                ProcessFinished(ds, manager, success, downloadedContent);
            }
        }

        /// <summary>
        /// Closes the record with SetupFinished, saves it when a manager is given, then counts it
        /// in its batch. A null record does nothing; a null manager skips only the save.
        /// </summary>
        private void ProcessFinished(DownloadState ds, IDownloadStateManager manager, bool success, Content downloadedContent)
        {
            if (ds != null)
            {
                ds.SetupFinished(null);
                if (manager != null)
                {
                    manager.Update(ds);
                }
                UpdateBatchDownload(ds, success);
            }
        }
        
        /// <summary>
        /// Returns true only when the record is NotStarted, no other download of it is running, and
        /// its batch exists; every false path leaves the record unchanged, cancelled or finished.
        /// </summary>
        protected bool PrepareForExecuting(DownloadState ds)
        {
            // check ds state
            if (ds.DownloadingStateAsProcessState != CDef.ProcessState.NotStarted)
            {
                Logger.Warn("DownloadState record which downloading state is invalid (" + ds.DownloadingState + " [must be " + CDef.ProcessState.NotStarted.Code + "]).");
                return false;
            }

            // arrange DownloadStats and BatchDownload to run this downloading.
            if (Context.PersistenceManager.RealtimeDownloadStateManager.IsDownloading(ds))
            {
                // avoid dead lock.
                ds.DownloadingStateAsProcessState = CDef.ProcessState.Finished;
                ds.ResultReasonAsDownloadResult = CDef.DownloadResult.Cancel;
                ds.Description = "Other downloading process is already running.";
                ProcessFinished(ds, Context.PersistenceManager.DownloadStateManager, true, null);
                return false;
            }

            // start this DownloadState as the process return true.
            IBatchDownloadManager batchDownloadManager = Context.PersistenceManager.BatchDownloadManager;
            IDownloadStateManager downloadStateManager = Context.PersistenceManager.DownloadStateManager;

            // BatchDownloadId must have a value; reading Value on a null id throws
            // InvalidOperationException.
            BatchDownload batchDownload = batchDownloadManager.SelectByKey(ds.BatchDownloadId.Value);
            if (batchDownload == null) {
                // With no batch to count against, the record is closed as cancelled and saved
                // directly instead of going through ProcessFinished.
                ds.ResultReasonAsDownloadResult = CDef.DownloadResult.Cancel;
                ds.DownloadingStateAsProcessState = CDef.ProcessState.Finished;
                ds.SetupFinished(null);
                downloadStateManager.Update(ds);
                Logger.Warn("BatchDownload record was not found so the process is cancelled.");
                return false;
            }

            // The first record of a batch to start moves it to Running; DownloadStartedAt is kept
            // once set, so a later start does not overwrite the first start time.
            if (batchDownload.DownloadingStateAsProcessState != CDef.ProcessState.Running)
            {
                batchDownload.DownloadingStateAsProcessState = CDef.ProcessState.Running;
                batchDownload.ResultReasonAsDownloadResult   = CDef.DownloadResult.Running;
                if (!batchDownload.DownloadStartedAt.HasValue)
                {
                    batchDownload.DownloadStartedAt = DateTime.Now;
                }
                batchDownloadManager.Update(batchDownload);
            }

            return true;
        }

        /// <summary>
        /// Adds the record to exactly one batch counter, chosen by success and then by content
        /// type. For example, a failed folder record raises CountOfFailedFolders by one, and any
        /// type that is neither content nor pure folder goes to the Miscs counters.
        /// </summary>
        private BatchDownload UpdateBatchDownload(DownloadState ds, bool success)
        {
            BatchDownload batchDownload = Context.PersistenceManager.BatchDownloadManager.SelectByKey(ds.BatchDownloadId.Value);
            if (batchDownload == null) {
                return null;
            }

            CDef.ContentType contentType = ds.ContentTypeAsContentType;

            if (success)
            {
                if (CDef.ContentType.IsContent(contentType)) {
                    batchDownload.CountOfSuccessContents += 1;
                }
                else if (CDef.ContentType.IsFolderPure(contentType)) {  // except ServerCommonMaterials
                    batchDownload.CountOfSuccessFolders += 1;
                }
                else {
                    batchDownload.CountOfSuccessMiscs += 1;
                }
            }
            else
            {
                if (CDef.ContentType.IsContent(contentType)) {
                    batchDownload.CountOfFailedContents += 1;
                }
                else if (CDef.ContentType.IsFolderPure(contentType)) {
                    batchDownload.CountOfFailedFolders += 1;
                }
                else {
                    batchDownload.CountOfFailedMiscs += 1;
                }
            }

            // Completion is checked after the increment, and a single Update saves the counter
            // together with any finish state.
            if (batchDownload.IsProcessCompleted)
            {
                batchDownload.SetupFinished(null);
                AlertIfNeeded(batchDownload);
            }
            Context.PersistenceManager.BatchDownloadManager.Update(batchDownload);

            return batchDownload;
        }

        /// <summary>
        /// Shows a warning only when the batch belongs to the user logged in to this context and
        /// its result is ErrorPartial.
        /// </summary>
        private void AlertIfNeeded(BatchDownload b)
        {
            // if not currently logged in, nothing to do.
            if (Context.LoginInfo.UserId != b.UserId)
            {
                return;
            }

            // failure
            if (b.ResultReasonAsDownloadResult == CDef.DownloadResult.ErrorPartial)
            {
                Context.WebViewManager.ShowMessage(
                    new StringMessageDto(MessageResources.Warn_Batch_Download_Failure));
            }
        }


        // ========================================================================
        //
        // Protected functions
        //
        // ========================================================================

        // for mock-ization
        protected virtual LoginUserDto CreateLoginInfo(DownloadState ds)
        {
            // A null user makes Execute close the record as failed.
            User user = Context.PersistenceManager.UserCacheManager.GetUserWithTenantById(ds.UserId);
            if (user == null) {
                return null;
            }

            // Only the cached user is supplied; the two other constructor arguments are left null.
            LoginUserDto login = new LoginUserDto(user, null, null);

            return login;
        }

        // for mock-ization
        protected virtual Server CreateServerInfo(DownloadState ds)
        {
            // A null server also makes Execute close the record as failed.
            return Context.PersistenceManager.ServerCacheManager.GetServerById(ds.ServerId);
        }

        /// <summary>
        /// Downloads one content package, installs it and saves it. It returns the cached content
        /// when no connection is needed or the CMS reports no update, returns null when no file
        /// system can be created, and otherwise returns the saved content or null.
        /// </summary>
        protected virtual async Task<Content> ProcessDowloading(DownloadState ds, Server server,
            LoginUserDto login, Content dbContent = null)
        {
            if (!ContentUtil.IsServerConnectionRequired(Context, dbContent))
            {
                return dbContent;
            }

            ICmsInterface cmsIface = GetCmsInterface(server, login, ds);

            // if there is no update available , this method return value is null
            FileInfo fi = await cmsIface.DownloadContent(login, ds.ContentUuid, dbContent == null ? null : dbContent.ETag);
            if (fi == null) {
                return dbContent;
            }

            // install contents which are downloaded and save content data to local database.
            IContentFileSystem target = await Context.ContentFileSystemManager.CreateFileSystem(fi, login, server);
            if (target == null) {
                return null;
            }

            Content downloadedContent = null;
            try {

                ContentManifest manifest = await target.CreateManifest();
                downloadedContent = await Context.ContentFileSystemManager.Save(
                    ds.ContentUuid, fi, manifest, login, server);
                // An operation log is written only for real content types, not for folders or
                // other records.
                if (downloadedContent != null && CDef.ContentType.IsContent(downloadedContent.ContentTypeAsContentType))
                {
                    LogEntityUtil.InsertOperationLogFromContent(downloadedContent, Context, CDef.UserOperationType.ContentDownloadComplete, login, server);
                }
            }
            finally
            {
                // The file system is disposed in every case. The downloaded file is deleted only
                // when nothing was saved, for example when building the manifest throws.
                target.Dispose();
                // if tenant file removal is failed, it may cause trouble in the future.
                if (downloadedContent == null) {
                    // A delete error is logged and swallowed, so it cannot replace the outcome or
                    // exception of the save.
                    try {
                        fi.Delete();
                    }
                    catch (Exception e) {
                        Logger.Error(e);
                    }
                }
            }

            return downloadedContent;
        }

        // assumption that ds.BatchDownload must be registered before.
        private ICmsInterface GetCmsInterface(Server server, LoginUserDto login, DownloadState ds)
        {
            // Records on the session's own server reuse the session's CmsInterface. Any other
            // server gets a new interface that uses the batch's ApiKey as its access token, and
            // falls back to the session interface when the batch is gone.
            if (ds.ServerId == Server.Id)
            {
                return CmsInterface;
            }
            else
            {
                BatchDownload b = Context.PersistenceManager.BatchDownloadManager.SelectByKey(ds.BatchDownloadId.Value);
                if (b == null) {
                    return CmsInterface;
                }
                ICmsInterface iface = Context.CreateCmsInterface(server);
                iface.AccessToken = b.ApiKey;
                return iface;
            }
        }

        /// <summary>
        /// Registers a ContentDownloadComplete log only for batches of the Content download type;
        /// the record and success arguments are not read.
        /// </summary>
        private void InsertOperationLogIfNecessary(BatchDownload b, DownloadState ds, Content c, bool success = true)
        {
            // generate complete log if it's per-content process
            if (b.DownloadTypeAsDownloadType != CDef.DownloadType.Content)
            {
                return;
            }

            OperationLog log =
                new OperationLog {
                OperationCodeAsUserOperationType = CDef.UserOperationType.ContentDownloadComplete
            };
            LogEntityUtil.ApplyContextInfoTo(log, Context);
            log.ApplyContentInfo(c);
            Context.PersistenceManager.OperationLogManager.Register(log);
        }

        /// <summary>
        /// Fetches message.json through a conditional request keyed on the cached ETag and stores
        /// the whole text as a Content record for the user and server.
        /// </summary>
        protected virtual async Task<Content> UpdateMessageJson(
            DownloadState ds, _Ent.Server server, LoginUserDto login)
        {
            Content dbMessage = Context.PersistenceManager.ContentCacheManager
                .GetMessageJson(login.UserId, server.Id);

            // get message.json from CMS
            ICmsInterface cmsIface = GetCmsInterface(server, login, ds);
            string messageStr = await cmsIface.GetMessageJson(
                login, (dbMessage == null) ? null : dbMessage.ETag);
            // An empty or null reply means no change, so the cached record, possibly null, is
            // returned unchanged.
            if (string.IsNullOrEmpty(messageStr))
            {
                return dbMessage;
            }

            // reflect new message.json to top page record in the database.
            DateTime now = DateTime.Now;
            JObject messageJson = JObject.Parse(messageStr);

            if (dbMessage == null)
            {
                // The first fetch creates the record under the fixed UUID that later lookups by
                // user and server are expected to find.
                dbMessage = new Content
                {
                    ContentUuid = "m-json",  // MUST be immutable
                    ContentName = "MessageJson",
                    ContentTypeAsContentType = CDef.ContentType.MessageJson
                };
                ContentUtil.Populate(dbMessage, login, server);
            }

            // The raw JSON text is kept in Description, and the ETag comes from the JSON's own
            // "etag" field rather than from the response.
            dbMessage.Description = messageStr;
            dbMessage.ETag = JsonUtil.OptString(messageJson, "etag");
            dbMessage.DownloadedAt = now;
            dbMessage.LastCheckTimeOnCmsAt = now;
            dbMessage.LastUpdatedOnCmsAt = now;
            dbMessage.UpdatedAt = now;
            dbMessage.UpdatedAtOnCmsOnDownloaded = now;
            // All timestamps share one DateTime.Now value, so they match exactly for each refresh.
            Context.PersistenceManager.ContentCacheManager.RegisterOrUpdate(dbMessage);

            return dbMessage;
        }
    }
}
