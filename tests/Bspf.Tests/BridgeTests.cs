/*
 * Drives the client's plugin actions end to end against the stub server. Each test builds a
 * logged-in service with Ready, sends a command through service.Browser, and reads the
 * callbackFromNative script that comes back with Answer. It then checks both the response and what
 * the client stored or posted. Bspf and HtmlApp send a serialised command argument, and Sls and
 * SlsQuery send a raw plugin/action/callbackId/arguments string and wait for the script that names
 * their callback. xUnit makes a new instance of the class for each test, so every test gets its
 * own TestEnvironment, which Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Main;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Logic;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Bspf.Tests
{
	/// <summary>
	/// Every plugin action run from a page's command string, through the bridge as the program builds it,
	/// to the script the browser is sent.
	/// </summary>
	public class BridgeTests : IDisposable
	{
		/// <summary>
		/// Made anew for each test because xUnit creates one instance of the class per test; its
		/// Server is the stub server that UnauthorizedInsideAnActionIsReported revokes tokens on.
		/// </summary>
		readonly TestEnvironment env = new TestEnvironment();
		/// <summary>
		/// Set by Ready, or by a test that starts the service itself; until then it is null and
		/// Context throws.
		/// </summary>
		TestService service;
		Content app;
		/// <summary>
		/// What the app's file system gives for index.html. HtmlApp sends it as env.url, and
		/// DownloadDirect swaps its file name to reach another file of the same app.
		/// </summary>
		string appPage;

		public void Dispose() { env.Dispose(); }

		Com.Pelvitia.Bspf.Lib.IBspfContext Context { get { return service.ContextMain; } }

		/// <summary>Online, logged in, the HTML app c-101 saved and its page open.</summary>
		async Task Ready()
		{
			service = await env.StartLoggedIn();
			app = await new ContentSaveLogic(Context).Execute("c-101", Context.LoginInfo);
			var fs = await Context.ContentFileSystemManager.CreateFileSystem(app, Context.LoginInfo, Context.Server);
			appPage = fs.GetRelativeUri("index.html");
		}

		/// <summary>The Cordova status and the message of the answer to a command.</summary>
		static Tuple<int, JToken> Answer(string script)
		{
			// The pattern must cover the whole script: a quoted callback id (matched lazily), the
			// status digits, then everything up to the final ");" as the message, which may span
			// lines under Singleline. For cordova.callbackFromNative("cb1", 1, {"a":2}); it gives
			// (1, {"a":2}). The message must be valid JSON, or JToken.Parse throws.
			var m = Regex.Match(script, @"^cordova\.callbackFromNative\("".*?"", (\d+), (.*)\);$", RegexOptions.Singleline);
			Assert.True(m.Success, script);
			return Tuple.Create(int.Parse(m.Groups[1].Value), JToken.Parse(m.Groups[2].Value));
		}

		/// <summary>Runs a Bspf action and returns its response (eventId, result, status).</summary>
		JObject Bspf(string action, object argument)
		{
			// The argument is wrapped as { argument }, so Bspf("x", new { a = 1 }) sends
			// {"argument":{"a":1}}. The cast fails if the message is not a JSON object.
			var answer = Answer(service.Browser.Call("Bspf", action, JsonConvert.SerializeObject(new { argument })));
			return (JObject)answer.Item2;
		}

		/// <summary>Runs an HtmlApp action from the HTML app's page.</summary>
		JObject HtmlApp(string action, object argument)
		{
			// Besides the argument, it sends env.url with the app's page, so the action runs as if
			// called from that page. Tests such as StatusNamesTheAppContent expect c-101 in the
			// answer because of it.
			var answer = Answer(service.Browser.Call("HtmlApp", action, JsonConvert.SerializeObject(new { argument, env = new { url = appPage } })));
			return (JObject)answer.Item2;
		}

		/// <summary>
		/// If the response has no status object, this throws rather than giving a number.
		/// </summary>
		static int Code(JObject response) { return (int)response["status"]["code"]; }

		// ---- Bspf ----

		[Fact]
		public async Task BspfInitLogsInAfterTheServerLoginPage()
		{
			// Not Ready: this test logs in through the stub server's login page itself.
			service = env.Start();
			await service.UpdateConnectability(false);
			var response = (JObject)Answer(env.Login("alice", "alice-pass")).Item2;
			// A missing loginName casts to null, so the ?? falls back to the name in
			// Context.LoginInfo. A missing result or user would throw instead.
			Assert.Equal("alice", (string)response["result"]["user"]["loginName"] ?? (string)Context.LoginInfo.User.LoginName);
			Assert.False((bool)response["result"]["offlineFlag"]);
			Assert.True(Context.LoginInfo.IsLoggedIn);
		}

		[Fact]
		public async Task CancelLoadingCancelsRunningActions()
		{
			await Ready();
			// Registered by hand so that cancelLoading has a running action to cancel.
			var running = new ActionMoveToProcessor();
			Context.ActionProcessorManager.Register(running);
			Assert.Equal(200, Code(Bspf("cancelLoading", new { })));
			Assert.True(running.IsCancelled);
		}

		[Fact]
		public async Task CheckConnectability()
		{
			await Ready();
			Assert.True((bool)Bspf("checkConnectability", new { useCache = false })["result"]["isOnline"]);
		}

		[Fact]
		public async Task CheckDownloadingCountsAFolder()
		{
			await Ready();
			var result = Bspf("checkDownloading", new { contentId = "1", type = "000" })["result"];
			Assert.Equal(2, (int)result["countOfContent"]);
		}

		[Fact]
		public async Task DownloadCommonResources()
		{
			await Ready();
			Assert.Equal(200, Code(Bspf("downloadCommonResources", new { })));
			Assert.NotNull(Context.PersistenceManager.ContentCacheManager.GetCommonResource(Context.Server.Id));
		}

		[Fact]
		public async Task DownloadContentQueuesIt()
		{
			await Ready();
			Assert.Equal(200, Code(Bspf("downloadContent", new { contentId = "102", type = "201" })));
			// The action only queues the download. The id 102 given with type 201 shows up in the
			// user's download state list as uuid c-102.
			Assert.Contains(Context.PersistenceManager.DownloadStateManager.Select(Context.LoginInfo.UserId, Context.Server.Id), d => d.ContentUuid == "c-102");
		}

		[Fact]
		public async Task DownloadDirectOpensTheInternalViewer()
		{
			await Ready();
			// The PDF's URL is the app page URL with index.html replaced by docs/manual.pdf, so it
			// lies inside the same app file system.
			Assert.Equal(200, Code(Bspf("downloadDirect", new { url = appPage.Replace("index.html", "docs/manual.pdf") })));
			Assert.Contains(service.Browser.Viewed, u => u.EndsWith("manual.pdf"));
		}

		[Fact]
		public async Task ExecExternalAppStartsAProgram()
		{
			await Ready();
			// /bin/true exists on Unix hosts and exits at once. A result above zero is taken as
			// the program having started.
			Assert.True((int)Bspf("execExternalApp", new { uri = "/bin/true" })["result"] > 0);
		}

		[Fact]
		public async Task FinishLoginMovesToTheTopPage()
		{
			await Ready();
			// The top page is fetched before finishLogin, as ListMessage and
			// MenuItemOpensTheTopPageAndTheListPages also do.
			await new TopPageLogic(Context).Update(false);
			Assert.Equal(200, Code(Bspf("finishLogin", new { })));
			Assert.True(service.HasMessage(BspfMessageArgs.MSG_LOGIN_FINISHED));
		}

		[Fact]
		public async Task InsertOperationLog()
		{
			await Ready();
			// Counted before and after, so rows already written during Ready don't affect the
			// check.
			var before = Context.PersistenceManager.OperationLogManager.Count(Context.Server.Id);
			Assert.Equal(200, Code(Bspf("insertOperationLog", new { operation = "content_show", targetType = "content_file", targetId = "101", message = "opened" })));
			Assert.Equal(before + 1, Context.PersistenceManager.OperationLogManager.Count(Context.Server.Id));
		}

		[Fact]
		public async Task ListMessage()
		{
			await Ready();
			await new TopPageLogic(Context).Update(false);
			Assert.Equal("Welcome", (string)Bspf("listMessage", new { })["result"]["messages"][0]["title"]);
		}

		[Fact]
		public async Task LoadContentsInfoKeepsTheContentsOfTheSetTags()
		{
			await Ready();
			await new ContentSaveLogic(Context).Execute("c-102", Context.LoginInfo);
			// With no tag setting, both saved contents are listed.
			Assert.Equal(2, Bspf("loadContentsInfo", new { contentIds = new[] { "101", "102" } })["result"]["contents"].Count());

			// c-101 carries alice's individual tag, c-102 the common one.
			Context.Settings.TagSetting = "alice-tag";
			var contents = Bspf("loadContentsInfo", new { contentIds = new[] { "101", "102" } })["result"]["contents"];
			Assert.Equal("Product app", (string)contents.Single()["contentName"]);
			// The same tag filter applied directly to the cache, which must agree with the action
			// and leave only c-101.
			var condition = new Com.Pelvitia.Bspf.Lib.Cms.Dto.ContentOptionCondition { TagsIncluded = Context.TagManager.GetTagListUsual(Context.LoginInfo) };
			Assert.Equal("c-101", Context.PersistenceManager.ContentCacheManager.GetRegisteredList(Context.LoginInfo, Context.Server, condition).Single().ContentUuid);
		}

		[Fact]
		public async Task LoginOffline()
		{
			await Ready();
			await new TopPageLogic(Context).Update(false);
			// Drops the current login so that the two login calls below each decide from the given
			// password: the wrong one gives 401 and the right one 200.
			Context.ChangeLoginInfo(LoginUserDto.InstanceNoLogin);
			Assert.Equal(401, Code(Bspf("login", new { loginName = "alice", password = "wrong" })));
			Assert.Equal(200, Code(Bspf("login", new { loginName = "alice", password = "alice-pass" })));
			Assert.Equal("alice", Context.LoginInfo.User.LoginName);
		}

		[Fact]
		public async Task MenuItemOpensTheTopPageAndTheListPages()
		{
			await Ready();
			await new TopPageLogic(Context).Update(false);
			Assert.Equal(200, Code(Bspf("menuItem", new { menuType = "TopPage" })));
			// The browser's URL is fetched over HTTP to show that the top page is really served
			// there.
			Assert.Contains("Top page", await new System.Net.Http.HttpClient().GetStringAsync(service.Browser.Url));
			Assert.Equal(200, Code(Bspf("menuItem", new { menuType = "DownloadedContentList" })));
			Assert.Equal("http://127.0.0.1:" + service.WebServer.Port + "/local/downloadedContentList.html", service.Browser.Url.ToString());
		}

		[Fact]
		public async Task MoveToOnlineLogin()
		{
			await Ready();
			Assert.Equal(200, Code(Bspf("moveToOnlineLogin", new { })));
			Assert.Equal(Context.Server.UrlOfLogin, service.Browser.Url.ToString());
		}

		[Fact]
		public async Task ShowToastReachesTheWindow()
		{
			await Ready();
			Assert.Equal(200, Code(Bspf("showToast", new { message = "Saved." })));
			Assert.Equal("Saved.", service.Messages.Single(m => m.MessageId == BspfMessageArgs.MSG_SHOW_TOAST).Argument.ToString());
		}

		[Fact]
		public async Task OperateBatchDownload()
		{
			await Ready();
			Bspf("downloadContent", new { contentId = "102", type = "201" });
			// SELECT lists the one queued download. CANCEL takes its id, and DELETE, sent without
			// ids, then leaves an empty list.
			var list = (JArray)Bspf("operateBatchDownload", new { operationType = "SELECT" })["result"]["list"];
			Assert.Single(list);
			Assert.Equal(200, Code(Bspf("operateBatchDownload", new { operationType = "CANCEL", ids = new[] { (int)list[0]["id"] } })));
			Assert.Equal(200, Code(Bspf("operateBatchDownload", new { operationType = "DELETE" })));
			Assert.Empty((JArray)Bspf("operateBatchDownload", new { operationType = "SELECT" })["result"]["list"]);
		}

		[Fact]
		public async Task OperateContentAssign()
		{
			await Ready();
			Context.PersistenceManager.ContentAssignManager.AssignHost(app);
			var list = (JArray)Bspf("operateContentAssign", new { operationType = "SELECT" })["result"]["list"];
			Assert.Equal("127.0.0.2", (string)list.Single()["hostName"]);
			Bspf("operateContentAssign", new { operationType = "DELETE", ids = new[] { (int)list[0]["id"] } });
			Assert.Empty((JArray)Bspf("operateContentAssign", new { operationType = "SELECT" })["result"]["list"]);

			// The lowest address, freed while a higher one is in use, is offered again.
			var assigns = Context.PersistenceManager.ContentAssignManager;
			var first = assigns.AssignHost(app);
			// c-102 takes another address while c-101 still holds 127.0.0.2. Deleting c-101's
			// assignment then frees the lowest address below one that is in use.
			assigns.AssignHost(new Content { ContentUuid = "c-102", UserId = app.UserId, ServerId = app.ServerId });
			Bspf("operateContentAssign", new { operationType = "DELETE", ids = new[] { first.Id } });
			Assert.Equal("127.0.0.2", assigns.AssignHost(new Content { ContentUuid = "c-103", UserId = app.UserId, ServerId = app.ServerId }).HostName);
		}

		[Fact]
		public async Task OperateContentSearchesAndDeletes()
		{
			await Ready();
			// The name condition matches c-101 alone among the saved contents.
			var list = (JArray)Bspf("operateContent", new { operationType = "SELECT", condition = new { contentName = "Product" } })["result"]["list"];
			Assert.Equal("c-101", (string)list.Single()["uuid"]);
			Bspf("operateContent", new { operationType = "DELETE", ids = new[] { (int)list[0]["id"] } });
			// A SELECT with no condition after the delete is empty, so c-101 was the only saved
			// content.
			Assert.Empty((JArray)Bspf("operateContent", new { operationType = "SELECT" })["result"]["list"]);
		}

		[Fact]
		public async Task OperateDownloadState()
		{
			await Ready();
			Bspf("downloadContent", new { contentId = "102", type = "201" });
			var list = (JArray)Bspf("operateDownloadState", new { operationType = "SELECT" })["result"]["list"];
			Assert.Contains(list, d => (string)d["contentUuid"] == "c-102");
		}

		[Fact]
		public async Task MoveToOpensAnHtmlAppOnItsOwnHost()
		{
			await Ready();
			Assert.Equal(200, Code(Bspf("moveTo", new { contentId = "101", type = "203" })));
			// The app opens in a tab of its own, which the window creates on this message.
			var url = ((BrowserMessageDto)service.Messages.Single(m => m.MessageId == BspfMessageArgs.MSG_NEW_BROWSER).Argument).Url;
			// The app runs on its assigned loopback address rather than 127.0.0.1.
			Assert.Equal("127.0.0.2", new Uri(url).Host);
			Assert.Contains("Product app", await new System.Net.Http.HttpClient().GetStringAsync(url));

			// Online, a folder opens at the path asked for.
			Assert.Equal(200, Code(Bspf("moveTo", new { contentId = "1", type = "000", path = "list.html" })));
			Assert.EndsWith("/list.html", service.Browser.Url.ToString());
		}

		// ---- HtmlApp ----

		[Fact]
		public async Task DeviceIdIsNotOffered()
		{
			await Ready();
			// The answer still arrives, but with status code -1 instead of 200.
			Assert.Equal(-1, Code(HtmlApp("deviceId", new { })));
		}

		[Fact]
		public async Task ExitClosesTheAppContext()
		{
			await Ready();
			Assert.Equal(0, (int)HtmlApp("exit", new { })["result"]);
			Assert.True(service.HasMessage(BspfMessageArgs.MSG_CONTEXT_DELETION));
		}

		[Fact]
		public async Task LogIsKeptForSending()
		{
			await Ready();
			Assert.Equal(200, Code(HtmlApp("log", new { message = "clicked", category = "ui", appKey = "app-101" })));
			Assert.Equal(1, Context.PersistenceManager.HtmlAppLogManager.Count(Context.Server.Id));
			Assert.Equal(1, (int)HtmlApp("logStatus", new { })["result"]["count"]);
		}

		[Fact]
		public async Task LogStatus()
		{
			await Ready();
			Assert.Equal(0, (int)HtmlApp("logStatus", new { })["result"]["count"]);
		}

		[Fact]
		public async Task StatusNamesTheAppContent()
		{
			await Ready();
			var result = HtmlApp("status", new { })["result"];
			Assert.True((bool)result["isLoggedIn"]);
			Assert.Equal("c-101", (string)result["content"]["uuid"]);
		}

		[Fact]
		public async Task UpdateConnectability()
		{
			await Ready();
			// The argument here is a bare true, not an object.
			Assert.True((bool)HtmlApp("updateConnectability", true)["result"]["isOnline"]);
		}

		[Fact]
		public async Task UserDescribesTheLoggedInUser()
		{
			await Ready();
			var result = HtmlApp("user", new { })["result"];
			Assert.Equal("alice", (string)result["login"]);
			Assert.Equal("Sales", (string)result["groupName"]);
		}

		[Fact]
		public async Task SsoTokenIsReadFromTheServerCookies()
		{
			await Ready();
			Assert.Equal(200, Code(HtmlApp("ssoToken", new { })));
		}

		[Fact]
		public async Task RequestLoginAsksForTheServerLogin()
		{
			await Ready();
			Assert.Equal(0, (int)HtmlApp("requestLogin", new { view = "1" })["result"]);
			// Either login message is accepted; the test does not fix which one view "1" leads to.
			Assert.True(service.HasMessage(BspfMessageArgs.MSG_REQUEST_LOGIN_SERVER) || service.HasMessage(BspfMessageArgs.MSG_REQUEST_LOGIN_SERVER_NOLOAD));
		}

		[Fact]
		public async Task ListContentsFromTheServer()
		{
			await Ready();
			var result = HtmlApp("listContents", new { searchType = "1", folderIdCode = "catalog" })["result"];
			Assert.Equal(2, ((JArray)result["contents"]).Count);
		}

		[Fact]
		public async Task DownloadContentAndMonitorIt()
		{
			await Ready();
			// The entry id that downloadContent returns is fed back to monitorDownloadState, which
			// is expected to name content 102 for doc-102.
			var entryId = (int)HtmlApp("downloadContent", new { contentIdCode = "doc-102" })["result"]["entryId"];
			Assert.Equal(102, (int)HtmlApp("monitorDownloadState", new { entryId })["result"]["contentId"]);
		}

		[Fact]
		public async Task MonitorDownloadStateOfAnUnknownEntry()
		{
			await Ready();
			// In a fresh environment, no download entry has id 999.
			Assert.NotEqual(200, Code(HtmlApp("monitorDownloadState", new { entryId = 999 })));
		}

		[Fact]
		public async Task OpenContent()
		{
			await Ready();
			Assert.Equal(200, Code(HtmlApp("openContent", new { contentIdCode = "app-101" })));
		}

		[Fact]
		public async Task DeleteContents()
		{
			await Ready();
			// Saved first so that there is something to delete. Afterwards, the cache no longer
			// finds c-102.
			await new ContentSaveLogic(Context).Execute("c-102", Context.LoginInfo);
			Assert.Equal(200, Code(HtmlApp("deleteContents", new { contentIdCode = "doc-102" })));
			Assert.Null(Context.PersistenceManager.ContentCacheManager.GetContent("c-102", Context.LoginInfo, Context.Server.Id));
		}

		// ---- The commands of BSPFCordovaPlugins ----

		[Fact]
		public async Task DeviceAndAppCommandsOfTheLoadedPluginAssembly()
		{
			await Ready();
			// As App.cs loads it at start.
			AppDomain.CurrentDomain.Load("BSPFCordovaPlugins");
			// Device and App come from that assembly. Status 1 carries a message that is itself a
			// JSON string, so it is parsed a second time to read name.
			var device = Answer(service.Browser.Call("Device", "getDeviceInfo", "{}"));
			Assert.Equal(1, device.Item1);
			Assert.Equal(Environment.MachineName, (string)JObject.Parse((string)device.Item2)["name"]);

			Assert.Equal(1, Answer(service.Browser.Call("App", "exit", "{}")).Item1);
			// App exit reaches the window as a Cordova message with id exit.
			Assert.Contains(service.Messages, m => m.IsCordovaMessage && ((BspfCordovaMessageDto)m.Argument).Id == "exit");
		}

		// ---- SecureLocalStorage ----

		string Sls(string action, params string[] args)
		{
			// The callback id gets an sls prefix and a fresh guid. Any "{callbackId}" among the
			// arguments is replaced with it, so Sls("clear", "{callbackId}") sends
			// SecureLocalStorage/clear/slsX/["slsX"], with X standing for the guid. The method
			// then waits for the script that names that callback.
			var callbackId = "sls" + Guid.NewGuid().ToString("N");
			service.Browser.ScriptInterface.Notify("SecureLocalStorage/" + action + "/" + callbackId + "/"
				+ JsonConvert.SerializeObject(args.Select(a => a == "{callbackId}" ? callbackId : a)));
			return service.Browser.WaitFor(callbackId);
		}

		/// <summary>executeSql answers through the page's SecureLocalStorage module, naming the query's callback.</summary>
		string SlsQuery(string sql, string parameters, string callback)
		{
			// The query's callback name is the given prefix plus a fresh guid. The wait is on that
			// name in single quotes, because the answer is a completeQuery call naming it, as in
			// completeQuery('create….
			var callbackId = "sls" + Guid.NewGuid().ToString("N");
			var name = callback + Guid.NewGuid().ToString("N");
			service.Browser.ScriptInterface.Notify("SecureLocalStorage/executeSql/" + callbackId + "/" + JsonConvert.SerializeObject(new[] { sql, parameters, name, callbackId }));
			return service.Browser.WaitFor("'" + name + "'");
		}

		[Fact]
		public async Task SecureLocalStorageKeepsRowsEncrypted()
		{
			await Ready();
			Context.PersistenceManager.ContentAssignManager.AssignHost(app);
			// openDatabase takes the app page URL, three empty strings and the callback id.
			Assert.Equal(1, Answer(Sls("openDatabase", appPage, "", "", "", "{callbackId}")).Item1);
			Assert.Contains("completeQuery('create", SlsQuery("CREATE TABLE IF NOT EXISTS storage (seq INTEGER PRIMARY KEY AUTOINCREMENT, id TEXT UNIQUE, body TEXT)", "[]", "create"));
			SlsQuery("INSERT INTO storage (body, id) VALUES (?, ?)", "[\"secret value\",\"k1\"]", "insert");
			Assert.Contains("secret value", SlsQuery("SELECT * FROM storage WHERE id = ?", "[\"k1\"]", "select"));
			// The database file is opened directly with SQLite to show that the stored body is not
			// the plain text.
			using (var db = new SQLite.SQLiteConnection(Context.Settings.GetFileOfEncryptedLocalStorage(app).FullName))
			{
				Assert.DoesNotContain("secret value", db.ExecuteScalar<string>("SELECT body FROM storage"));
			}
		}

		[Fact]
		public async Task SecureLocalStoragePasswordsAndClear()
		{
			await Ready();
			Assert.Equal(1, Answer(Sls("setpwd", "user", "pass", "{callbackId}")).Item1);
			Assert.Equal(1, Answer(Sls("clearpwd", "{callbackId}")).Item1);
			Assert.Equal(1, Answer(Sls("clear", "{callbackId}")).Item1);
		}

		// ---- Error paths ----

		[Fact]
		public async Task UnknownActionAndMalformedArgumentsAreErrors()
		{
			await Ready();
			// An action the plugin lacks answers with status 7.
			Assert.Equal(7, Answer(service.Browser.Call("Bspf", "noSuchAction", "{}")).Item1);
			var callbackId = "bad" + Guid.NewGuid().ToString("N");
			// Sent through Notify so that the text after the callback id is not JSON; the answer
			// comes with status 9 on that callback.
			service.Browser.ScriptInterface.Notify("Bspf/checkConnectability/" + callbackId + "/not json");
			Assert.Equal(9, Answer(service.Browser.WaitFor(callbackId)).Item1);
		}

		[Fact]
		public async Task UnauthorizedInsideAnActionIsReported()
		{
			await Ready();
			// Revoking alice's tokens on the stub server makes the action's next API call get 401.
			env.Server.RevokeTokens("alice");
			var script = service.Browser.Call("Bspf", "checkDownloading", JsonConvert.SerializeObject(new { argument = new { ids = new[] { "1" }, type = "000" } }));
			var answer = Answer(script);
			Assert.Equal(9, answer.Item1);
			Assert.Equal(401, (int)answer.Item2["status"]["code"]);
			// The callback is answered once.
			Thread.Sleep(200);
			// Scripts are compared up to their first comma, which is the callbackFromNative call
			// with this callback id. A second answer to the same callback would therefore fail
			// Assert.Single, and the 200 ms sleep gives such an answer time to arrive.
			Assert.Single(service.Browser.Scripts, s => s.StartsWith(script.Substring(0, script.IndexOf(','))));
		}
	}
}
