/*
 * Tests content download and caching, top page update, reload, removal of withdrawn and expired
 * contents, delete-all, batch download, log sending and content search, all run with a logged-in
 * user. Each test starts the service through StartLoggedIn and works on the service's main
 * context. Some tests then edit or delete the server's data files under env.DataDir, and the next
 * call from the client is expected to notice that change. Results are checked in two places: the
 * content cache, and the archive and log folders on disk.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Logic;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Util;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Lib.Secure.Zip;
using Com.Pelvitia.Lib.Secure.Zip.Keys;
using Xunit;

namespace Bspf.Tests
{
	/// <summary>
	/// xUnit builds a new instance for each test and disposes it afterwards, so every test gets its
	/// own temporary folders, server and settings.
	/// </summary>
	public class ContentTests : IDisposable
	{
		readonly TestEnvironment env = new TestEnvironment();

		/// <summary>
		/// Disposing the environment also disposes the service that StartLoggedIn started.
		/// </summary>
		public void Dispose() { env.Dispose(); }

		[Fact]
		public async Task SavesContentAsEpkgAndSkipsUnchangedOnes()
		{
			var service = await env.StartLoggedIn();
			var context = service.ContextMain;

			// Downloads one content for the logged-in user; the result is also written to the
			// cache and to the saved-archive folder.
			var content = await new ContentSaveLogic(context).Execute("c-101", context.LoginInfo);

			Assert.Equal("Product app", content.ContentName);
			Assert.Equal(ContentStatus.Downloaded.Code, content.ContentStatus);
			// Cache entries are keyed by content id, login info and server id, so all three must
			// match the save.
			var cached = context.PersistenceManager.ContentCacheManager.GetContent("c-101", context.LoginInfo, context.Server.Id);
			Assert.NotNull(cached);
			var saved = context.Settings.GetPathOfArchiveCacheSaved(context.LoginInfo.UserId, context.Server.Id);
			// Single throws unless exactly one archive file exists after saving one content.
			var file = saved.GetFiles().Single();
			var password = service.GetPassword(file);
			// The archive can only be opened with the password that the service gives for that
			// file.
			using (var decoder = await EpkgDecoder.OpenAsync(file.FullName, new AppKey(password)))
			{
				Assert.True(await decoder.IsEpkg());
				using (var s = await decoder.OpenStreamForReadAsync("img/photo.bin"))
				{
					var read = new MemoryStream();
					s.CopyTo(read);
					// The entry read back from the archive must match the server's source file
					// byte for byte.
					Assert.Equal(File.ReadAllBytes(Path.Combine(env.DataDir, "items", "c-101", "img", "photo.bin")), read.ToArray());
				}
			}

			// Folder ids go through the same save logic, and the result has IsFolder set.
			var folder = await new ContentSaveLogic(context).Execute("f-1", context.LoginInfo);
			Assert.True(folder.IsFolder);
			Assert.Equal("Catalog", folder.ContentName);

			var written = file.LastWriteTimeUtc;
			// Passing the cached entry lets the save compare ETags. The test expects an unchanged
			// ETag and an archive whose write time has not moved, so the file was not rewritten.
			var again = await new ContentSaveLogic(context).Execute("c-101", context.LoginInfo, cached);
			Assert.Equal(cached.ETag, again.ETag);
			Assert.Equal(written, saved.GetFiles().Single(f => f.Name == file.Name).LastWriteTimeUtc);
		}

		[Fact]
		public async Task TopPageBringsMessagesCommonMaterialsAndNewArrivals()
		{
			var service = await env.StartLoggedIn();
			var context = service.ContextMain;
			var cache = context.PersistenceManager.ContentCacheManager;
			var uid = context.LoginInfo.UserId;
			var sid = context.Server.Id;

			// Updates the top page; the test then expects the message, the common resource and the
			// new-arrival list to be cached.
			var top = await new TopPageLogic(context).Update(false);

			Assert.Equal(ContentType.TopPage, top.ContentTypeAsContentType);
			Assert.Contains("Welcome", cache.GetMessageJson(uid, sid).Description);
			Assert.NotNull(cache.GetCommonResource(sid));
			// The common resources are expected to be unpacked into the server's common resource
			// directory, not only cached.
			Assert.True(File.Exists(Path.Combine(context.Settings.GetPathOfServerCommonResourceDirectory(sid).FullName, "css", "common.css")));
			Assert.NotNull(cache.GetNewArrivalList(uid, sid));
		}

		[Fact]
		public async Task ReloadMarksChangedContentsUpdatable()
		{
			var service = await env.StartLoggedIn();
			var context = service.ContextMain;
			var folder = await new ContentSaveLogic(context).Execute("f-1", context.LoginInfo);
			await new ContentSaveLogic(context).Execute("c-101", context.LoginInfo);
			// Changing the server's copy of index.html is what the reload is expected to detect.
			File.AppendAllText(Path.Combine(env.DataDir, "items", "c-101", "index.html"), "<!-- changed -->");

			await new ContentReloadLogic(context).ReloadFolder(folder);

			var cached = context.PersistenceManager.ContentCacheManager.GetContent("c-101", context.LoginInfo, context.Server.Id);
			// A changed content is marked Updatable; it is not downloaded again.
			Assert.Equal(ContentStatus.Updatable.Code, cached.ContentStatus);
		}

		[Fact]
		public async Task WithdrawnAndExpiredContentsAreRemoved()
		{
			var service = await env.StartLoggedIn();
			var context = service.ContextMain;
			var cache = context.PersistenceManager.ContentCacheManager;
			await new ContentSaveLogic(context).Execute("c-101", context.LoginInfo);
			await new ContentSaveLogic(context).Execute("c-102", context.LoginInfo);
			var saved = context.Settings.GetPathOfArchiveCacheSaved(context.LoginInfo.UserId, context.Server.Id);
			// One file-system entry is expected per saved content.
			Assert.Equal(2, saved.GetFileSystemInfos().Length);

			// Listing options page the registered contents.
			var paged = cache.GetRegisteredList(context.LoginInfo, context.Server, new Com.Pelvitia.Bspf.Lib.Cms.Dto.ContentOptionCondition { Offset = 1, Limit = 1 });
			// With Offset 1 and Limit 1 the paged list must hold only the second entry of the
			// unpaged list.
			Assert.Equal(cache.GetRegisteredList(context.LoginInfo, context.Server)[1].ContentUuid, paged.Single().ContentUuid);

			// Deleting c-102's data on the server makes it disappear from the server's side.
			Directory.Delete(Path.Combine(env.DataDir, "items", "c-102"), true);
			await context.TaskManager.ExecuteContentStatusUpdate();
			// The status update only marks the withdrawn content Deleted and leaves c-101
			// untouched; the row and file remain.
			Assert.Equal(ContentStatus.Deleted.Code, cache.GetContent("c-102", context.LoginInfo, context.Server.Id).ContentStatus);
			Assert.Equal(ContentStatus.Downloaded.Code, cache.GetContent("c-101", context.LoginInfo, context.Server.Id).ContentStatus);

			// The status update daemon is expected to remove the Deleted row and its archive.
			await service.ContentStatusUpdateDaemon.Execute();
			Assert.Null(cache.GetContent("c-102", context.LoginInfo, context.Server.Id));
			Assert.Single(saved.GetFileSystemInfos());

			var app = cache.GetContent("c-101", context.LoginInfo, context.Server.Id);
			// A publication end one minute in the past makes the content expired, so CleanupLogic
			// removes both the row and the file.
			app.PublicationEndAt = DateTime.Now.AddMinutes(-1);
			context.PersistenceManager.SqlHelper.GetContentDao().Update(app);
			await new CleanupLogic(context).Execute();
			Assert.Null(cache.GetContent("c-101", context.LoginInfo, context.Server.Id));
			Assert.Empty(saved.GetFileSystemInfos());
		}

		[Fact]
		public async Task DeleteAllRemovesTheUsersContentsAndFiles()
		{
			var service = await env.StartLoggedIn();
			var context = service.ContextMain;
			await new ContentSaveLogic(context).Execute("c-101", context.LoginInfo);
			await new ContentSaveLogic(context).Execute("c-102", context.LoginInfo);
			await new TopPageLogic(context).Update(false);

			await new ContentDeleteLogic(context).DeleteAll(context.LoginInfo.UserId, context.Server.Id);

			var cache = context.PersistenceManager.ContentCacheManager;
			Assert.Null(cache.GetContent("c-101", context.LoginInfo, context.Server.Id));
			Assert.Null(cache.GetContent("c-102", context.LoginInfo, context.Server.Id));
			// DeleteAll removes the user's contents, but the top page stays cached.
			Assert.NotNull(cache.GetTopPage(context.Server, context.LoginInfo));
		}

		[Fact]
		public async Task BatchDownloadWorksTheQueueToEmpty()
		{
			var service = await env.StartLoggedIn();
			var context = service.ContextMain;
			var logic = new BatchDownloadLogic(context);

			var batch = await logic.RegisterWithDuplicatedCheck(context, "f-1");
			var again = await logic.RegisterWithDuplicatedCheck(context, "f-1");
			// Registering the same folder twice returns the existing batch, not a new one.
			Assert.Equal(batch.Id, again.Id);
			// After both registrations, three download-state rows are expected for this user and
			// server.
			Assert.Equal(3, context.PersistenceManager.DownloadStateManager.Select(context.LoginInfo.UserId, context.Server.Id).Count());

			// The short interval makes the daemon work the queue quickly. The loop then polls up
			// to 300 times at 100 ms, about 30 seconds, for the queue-empty message.
			service.ContentDownloadDaemon.ChangeInterval(100);
			for (int i = 0; i < 300 && !service.HasMessage(BspfMessageArgs.MSG_DOWNLOAD_QUEUE_EMPTY); i++) await Task.Delay(100);

			Assert.True(service.HasMessage(BspfMessageArgs.MSG_DOWNLOAD_QUEUE_EMPTY));
			Assert.NotNull(context.PersistenceManager.ContentCacheManager.GetContent("c-101", context.LoginInfo, context.Server.Id));
			Assert.NotNull(context.PersistenceManager.ContentCacheManager.GetContent("c-102", context.LoginInfo, context.Server.Id));
		}

		[Fact]
		public async Task LogsAreSentAndKeptOnServerError()
		{
			var service = await env.StartLoggedIn();
			var context = service.ContextMain;
			LogEntityUtil.InsertOperationLogFromContent(new Content { ContentUuid = "c-101", ContentName = "Product app" }, context, UserOperationType.ContentShow);
			var operationLogs = context.PersistenceManager.OperationLogManager;

			// A plain file named logs blocks the folder that the server stores logs in, so the
			// send fails and the test expects the log row to stay.
			File.WriteAllText(Path.Combine(env.DataDir, "logs"), "not a folder");
			await service.OperationLogSendingDaemon.Execute();
			Assert.Equal(1, operationLogs.Count(context.Server.Id));

			File.Delete(Path.Combine(env.DataDir, "logs"));
			await service.OperationLogSendingDaemon.Execute();
			Assert.Single(env.Server.StoredLogs("operation_logs"));
			// After a successful send no rows are left waiting for upload.
			Assert.Empty(operationLogs.SelectForUploaded(context.Server.Id));

			// Sent rows are cleared by the next run, which sends nothing again.
			await service.OperationLogSendingDaemon.Execute();
			Assert.Single(env.Server.StoredLogs("operation_logs"));
			Assert.Equal(0, operationLogs.Count(context.Server.Id));

			var appLog = new Com.Pelvitia.Bspf.Lib.Persistence.Entity.Log.HtmlAppLog { ContentUuid = "c-101", ContentName = "Product app", LogCategoryName = "app" };
			LogEntityUtil.ApplyContextInfoTo(appLog, context);
			context.PersistenceManager.HtmlAppLogManager.Register(appLog);
			await service.HtmlAppLogSendingDaemon.Execute();
			// The HTML app log reaches the server with its category name under logcategory_name.
			Assert.Equal("app", (string)env.Server.StoredLogs("htmlapp_logs").Single()["logcategory_name"]);
			Assert.Empty(context.PersistenceManager.HtmlAppLogManager.SelectForUploaded(context.Server.Id));
		}

		[Fact]
		public async Task ApplicationLogFileIsSentAsItIs()
		{
			var service = await env.StartLoggedIn();
			// The appender is added to the repository of the sending logic's assembly, so that the
			// logic finds it by name.
			var hierarchy = (log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository(typeof(ApplicationLogSendingLogic).Assembly);
			// The old Configured flag is kept so that the finally block can restore it.
			var configured = hierarchy.Configured;
			// As App.config: a MinimalLock file appender on the root; only warnings, so the run's own lines stay out of the file.
			var appender = new log4net.Appender.FileAppender { Name = "ApplicationLogAppender", File = Path.Combine(env.Dir, "mpApplication.log"), LockingModel = new log4net.Appender.FileAppender.MinimalLock(),
				Layout = new log4net.Layout.PatternLayout("%level %logger - %message%newline"), Threshold = log4net.Core.Level.Warn };
			// A log4net appender opens its file only after ActivateOptions.
			appender.ActivateOptions();
			hierarchy.Root.AddAppender(appender);
			hierarchy.Configured = true;
			try
			{
				log4net.LogManager.GetLogger(typeof(ContentTests)).Warn("a line of the application log");
				await new ApplicationLogSendingLogic(service.ContextMain).Execute();

				var sent = Directory.GetFiles(Path.Combine(env.DataDir, "logs", "application_logs")).Single();
				// The sent file must equal the local log file byte for byte.
				Assert.Equal(File.ReadAllBytes(appender.File), File.ReadAllBytes(sent));
			}
			finally
			{
				// Removing and closing the appender releases the file and keeps other tests'
				// logging as it was.
				hierarchy.Root.RemoveAppender(appender);
				appender.Close();
				hierarchy.Configured = configured;
			}
		}

		[Fact]
		public async Task ContentsAreSearchedByCodeFolderAndCategory()
		{
			var service = await env.StartLoggedIn();
			var context = service.ContextMain;
			var cms = context.CreateCmsInterface();

			// The search takes a content code, a folder and a category, and null leaves that
			// filter out.
			var byCode = await cms.GetContents(context.LoginInfo, "app-101", null, null);
			Assert.Equal("Product app", byCode.Contents.Single().ContentName);
			Assert.Equal(2, (await cms.GetContents(context.LoginInfo, null, "catalog", null)).Count);
			Assert.Equal("doc-102", (await cms.GetContents(context.LoginInfo, null, null, "prices")).Contents.Single().ContentCode);
		}
	}
}
