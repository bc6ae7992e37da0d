/*
 * Drives a TestService from TestEnvironment against a stub server. The tests cover server
 * reachability, online login through env.Login, what that login caches locally, the session limit
 * read from the stub's portal.json, the notice for a revoked API key, offline login against the
 * cached users, and logout. Each test first calls UpdateConnectability(false) so the service knows
 * the server before anyone logs in. A fresh environment per test class instance is disposed
 * afterwards, so edits to the stub's data files do not carry over.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Com.Pelvitia.Bspf.Lib;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Exceptions;
using Com.Pelvitia.Bspf.Lib.Util;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Bspf.Tests
{
	public class LoginTests : IDisposable
	{
		readonly TestEnvironment env = new TestEnvironment();

		public void Dispose() { env.Dispose(); }

		[Fact]
		public async Task ConnectivityFollowsTheServer()
		{
			var service = env.Start();
			// A reachable server makes the check return true and stores the server with its
			// SsoTarget set to the origin plus "/login".
			Assert.True(await service.UpdateConnectability(false));
			var server = service.ContextMain.PersistenceManager.ServerCacheManager.GetServerByUrl(env.Server.Origin);
			Assert.Equal(env.Server.Origin + "/login", server.SsoTarget);
			Assert.False(service.IsOffline);

			// Disposing the stub server makes the next check return false and puts the service
			// into offline mode.
			env.Server.Dispose();
			Assert.False(await service.UpdateConnectability(false));
			Assert.True(service.IsOffline);
		}

		[Fact]
		public async Task OnlineLoginCachesUserTenantAndArchiveKey()
		{
			var service = env.Start();
			await service.UpdateConnectability(false);
			var script = env.Login("alice", "alice-pass");
			Assert.Contains(", 1, ", script);

			var login = service.ContextMain.LoginInfo;
			Assert.True(login.IsLoggedIn);
			Assert.True(login.IsAllLoginProcessFinished);
			Assert.True(service.HasMessage(BspfMessageArgs.MSG_LOGIN_FINISHED));
			Assert.Equal("alice", login.User.LoginName);
			Assert.Equal("Tenant A", login.User.Tenant.Name);
			Assert.False(string.IsNullOrEmpty(login.AccessToken));
			var users = service.ContextMain.PersistenceManager.UserCacheManager;
			var cached = users.GetUserWithTenantById(login.UserId);
			Assert.Equal("t-10", cached.Tenant.TenantUuid);
			Assert.True(users.SelectTenantServerSetting(cached.Tenant.Id, service.ContextMain.Server.Id).IsOfflineAuthenticationEnabled);
			var server = service.ContextMain.PersistenceManager.ServerCacheManager.GetServerById(service.ContextMain.Server.Id);
			// The archive key is cached in encrypted form together with its salt; decrypting it
			// with EncryptUtil must give back the stub's plain key string.
			Assert.Equal("stub-archive-key", Encoding.UTF8.GetString(EncryptUtil.Decrypt(server.ArchiveKeyAsBytes, server.ArchiveKeySaltAsBytes)));
		}

		[Fact]
		public async Task TooManySessionsAreReportedUntilALaterLogin()
		{
			var portal = Path.Combine(env.DataDir, "portal.json");
			// Lowering max_sessions from 3 to 1 before the service starts makes bob's login after
			// alice's exceed the limit. The Replace only works while the file holds exactly the
			// text "\"max_sessions\": 3".
			File.WriteAllText(portal, File.ReadAllText(portal).Replace("\"max_sessions\": 3", "\"max_sessions\": 1"));
			var service = env.Start();
			await service.UpdateConnectability(false);
			env.Login("alice", "alice-pass");
			env.Login("bob", "bob-pass");
			Assert.True(service.HasMessage(BspfMessageArgs.MSG_LOGIN_USER_TOO_MANY_REQUESTS));

			// A later correct login succeeds and is not refused again.
			File.WriteAllText(portal, File.ReadAllText(portal).Replace("\"max_sessions\": 1", "\"max_sessions\": 3"));
			env.Login("bob", "bob-pass");
			Assert.Equal("bob", service.ContextMain.LoginInfo.User.LoginName);
			// Single proves the too-many message was posted once in all, so bob's later successful
			// login added no second one.
			Assert.Single(service.Messages.Where(m => m.MessageId == BspfMessageArgs.MSG_LOGIN_USER_TOO_MANY_REQUESTS));
		}

		[Fact]
		public async Task RevokedApiKeyIsReportedOnce()
		{
			var service = env.Start();
			await service.UpdateConnectability(false);
			env.Login("alice", "alice-pass");
			// The delays give work started by the check time to post its message before the
			// assertion runs.
			await service.UpdateConnectability(true);
			await Task.Delay(500);
			Assert.False(service.HasMessage(BspfMessageArgs.MSG_UPDATE_APIKEY));

			env.Server.RevokeTokens("alice");
			await service.UpdateConnectability(true);
			await Task.Delay(500);
			// A second check after the revocation must not repeat the notice, so exactly one
			// MSG_UPDATE_APIKEY message may exist.
			await service.UpdateConnectability(true);
			await Task.Delay(500);
			Assert.Single(service.Messages.Where(m => m.MessageId == BspfMessageArgs.MSG_UPDATE_APIKEY));
		}

		[Fact]
		public async Task OfflineLoginChecksCacheAndTenantRules()
		{
			var service = env.Start();
			await service.UpdateConnectability(false);
			env.Login("alice", "alice-pass");
			env.Login("bob", "bob-pass");
			var users = service.ContextMain.PersistenceManager.UserCacheManager;

			// Alice's cached login returns her user with the right password and null with a wrong
			// one, while bob's is refused with an exception even with his correct password.
			Assert.Equal("alice", (await users.TryLogin("alice", "alice-pass")).LoginName);
			Assert.Null(await users.TryLogin("alice", "wrong"));
			await Assert.ThrowsAsync<LoginFailureException>(() => users.TryLogin("bob", "bob-pass"));

			var dao = service.ContextMain.PersistenceManager.SqlHelper.GetUserDao();
			var alice = dao.Query().Where(u => u.LoginName == "alice").First();
			// Moving the last online login eight days back makes the cached login fail with an
			// exception.
			alice.LastLoginOnlineAt = DateTime.Now.AddDays(-8);
			dao.Update(alice);
			await Assert.ThrowsAsync<LoginFailureException>(() => users.TryLogin("alice", "alice-pass"));

			alice.LastLoginOnlineAt = DateTime.Now;
			// With a recent online login again but a validity period that ended yesterday, the
			// cached login is refused once more.
			alice.ValidPeriodEndAt = DateTime.Now.AddDays(-1);
			dao.Update(alice);
			await Assert.ThrowsAsync<LoginFailureException>(() => users.TryLogin("alice", "alice-pass"));
		}

		[Fact]
		public async Task LogoutEndsTheApiSession()
		{
			var service = env.Start();
			await service.UpdateConnectability(false);
			env.Login("alice", "alice-pass");
			var cms = service.ContextMain.CreateCmsInterface();
			await cms.GetSettings();

			await cms.RequestLogout(LogoutInfoDto.create(service.ContextMain));

			// After logout, a newly created CMS interface gets a 401 from GetSettings, so the
			// session ended on the server and not only on the client.
			var e = await Assert.ThrowsAsync<BspfWebException>(() => service.ContextMain.CreateCmsInterface().GetSettings());
			Assert.Equal(401, e.StatusCode);
		}
	}
}
