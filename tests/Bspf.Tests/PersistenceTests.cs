/*
 * Opens the three SQLite helpers on files in a per-instance temporary directory and checks their
 * schema and seed data. The tests also check that deleting a batch download removes its download
 * states, how tags are looked up with and without a user, and that string and image resources
 * resolve. Each helper is disposed in its using block before the next one is opened or the
 * directory is deleted.
 */
using System;
using System.IO;
using System.Linq;
using Com.Pelvitia.Bspf.Lib.Persistence;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Resource.Resources;
using Xunit;

namespace Bspf.Tests
{
	public class PersistenceTests : IDisposable
	{
		readonly string dir = Path.Combine(Path.GetTempPath(), "bspf-db-" + Guid.NewGuid().ToString("N"));

		public PersistenceTests() { Directory.CreateDirectory(dir); }

		public void Dispose() { Directory.Delete(dir, true); }

		[Fact]
		public void OpenHelpersCreateSchemaAndSeedNoLoginUser()
		{
			// A new database gets exactly one user, stored under key 0 with the login name
			// "__nologin__".
			using (var bspf = new BspfSqliteOpenHelper(Path.Combine(dir, "bspf.db")))
			{
				var seed = bspf.GetUserDao().GetByKey(0);
				Assert.Equal("__nologin__", seed.LoginName);
				Assert.Single(bspf.GetUserDao().Query().ToList());
				Assert.NotNull(bspf.GetServerDao().LoadOrCreateServer("http://127.0.0.1:1/"));
				Assert.Equal("http://127.0.0.1:1", bspf.GetServerDao().Query().Single().Origin);
			}
			// Opening again keeps the one seeded user.
			using (var bspf = new BspfSqliteOpenHelper(Path.Combine(dir, "bspf.db")))
			{
				Assert.Single(bspf.GetUserDao().Query().ToList());
			}
			// The logging and storage databases start empty; an unknown storage key for user 0
			// gives null.
			using (var log = new LoggingSqliteOpenHelper(Path.Combine(dir, "log.db")))
			{
				Assert.Empty(log.GetOperationLogDao().Query().ToList());
				Assert.Empty(log.GetHtmlAppLogDao().Query().ToList());
			}
			using (var storage = new StorageSqliteOpenHelper(Path.Combine(dir, "common.db")))
			{
				Assert.Null(storage.GetLocalStorageDao().GetByStorageKey("k", 0));
			}
		}

		[Fact]
		public void DeletingBatchDownloadCascadesToDownloadStates()
		{
			// Two batches each get one download state; deleting one batch must leave only the
			// other batch's state, proving the delete cascades and stays limited to its own rows.
			using (var bspf = new BspfSqliteOpenHelper(Path.Combine(dir, "bspf.db")))
			{
				var server = bspf.GetServerDao().LoadOrCreateServer("http://127.0.0.1:1");
				var batch = new BatchDownload { ServerId = server.Id, UserId = 0 };
				bspf.GetBatchDownloadDao().Insert(batch);
				var other = new BatchDownload { ServerId = server.Id, UserId = 0 };
				bspf.GetBatchDownloadDao().Insert(other);
				bspf.GetDownloadStateDao().Insert(new DownloadState { BatchDownloadId = batch.Id, UserId = 0 });
				bspf.GetDownloadStateDao().Insert(new DownloadState { BatchDownloadId = other.Id, UserId = 0 });

				bspf.GetBatchDownloadDao().Delete(batch);

				Assert.Equal(new int?[] { other.Id }, bspf.GetDownloadStateDao().Query().ToList().Select(s => s.BatchDownloadId).ToArray());
			}
		}

		[Fact]
		public void TagsOfUserIncludeSharedOnes()
		{
			using (var bspf = new BspfSqliteOpenHelper(Path.Combine(dir, "bspf.db")))
			{
				var dao = bspf.GetTagDao();
				// A tag with a null UserId is shared. For user 5, GetByNamesAll returns user 5's
				// tag plus the shared one, 2 in all, and never user 6's. With null, it returns
				// only the shared tag.
				dao.Insert(new Tag { TagName = "a", UserId = 5 });
				dao.Insert(new Tag { TagName = "a", UserId = null });
				dao.Insert(new Tag { TagName = "a", UserId = 6 });
				Assert.Equal(2, dao.GetByNamesAll(5, "a").Count());
				Assert.Single(dao.GetByNamesAll(null, "a"));
			}
		}

		[Fact]
		public void ResourceKeysResolve()
		{
			// Resource keys must resolve to their strings and to an icon 16 pixels wide.
			Assert.Equal("確認", MessageResources.Title_Confirm);
			Assert.False(string.IsNullOrEmpty(ControlResources.Label_App_Name));
			Assert.Equal(16, ControlResources.icon.Width);
			Assert.Equal("DL 済", ClassificationResources.ContentStatus_Downloaded);
		}
	}
}
