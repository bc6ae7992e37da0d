/*
 * Tests drive the service's embedded web server with real loopback requests and compare each reply
 * with files on disk or known text. They cover app pages and framework scripts, saved contents
 * served as whole files or as extracted folders, and entries read from a plain zip package,
 * including one large entry that is streamed. They also cover app pages and common materials on an
 * assigned loopback host. Each test starts its service from its own TestEnvironment, and some log
 * in first; the environment and HttpClient are disposed after each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Com.Pelvitia.Bspf.Lib.Logic;
using Xunit;

namespace Bspf.Tests
{
	public class WebServerTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets a fresh environment and
		/// data directory.
		/// </summary>
		readonly TestEnvironment env = new TestEnvironment();
		readonly HttpClient http = new HttpClient();

		public void Dispose() { http.Dispose(); env.Dispose(); }

		string Local(TestService service, string path) { return "http://127.0.0.1:" + service.WebServer.Port + path; }

		/// <summary>
		/// Expected text comes from the assets folder copied beside the test assembly.
		/// </summary>
		static string Asset(string path) { return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "assets", path)); }

		[Fact]
		public async Task ServesLocalPagesAndFrameworkScripts()
		{
			var service = env.Start();
			// As AppBspfService registers the app's pages (beside the entry assembly).
			service.WebServer.ScrambleManager.Register(new Com.Pelvitia.Bspf.Lib.Service.Http.ScrambledPathInfo(
				new DirectoryInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "assets", "www")), "local"));

			// Each page registered under the "local" prefix must come back as exactly the asset
			// text.
			foreach (var page in new[] { "login.html", "downloadedContentList.html", "batchDownloadList.html", "downloadingStateList.html", "contentAssignList.html" })
			{
				Assert.Equal(Asset(Path.Combine("www", page)), await http.GetStringAsync(Local(service, "/local/" + page)));
			}
			// The scripts are checked for known markers only, not compared whole.
			var cordova = await http.GetStringAsync(Local(service, "/local/js/lib/v3.0/cordova.js"));
			Assert.Contains("callbackFromNative", cordova);
			Assert.Contains("cordova.define(\"cordova/channel\"", cordova);
			var resources = await http.GetStringAsync(Local(service, "/local/js/lib/v3.0/bspf_resources.js"));
			Assert.Contains("\"title_confirm\" : \"確認\"", resources);
			Assert.Contains("ContentStatus : {", resources);
			Assert.Contains("\"11\" : \"DL 済\"", resources);
			Assert.Equal(HttpStatusCode.OK, (await http.GetAsync(Local(service, "/__status/"))).StatusCode);
		}

		[Fact]
		public async Task ServesSavedContentsWhole()
		{
			var service = await env.StartLoggedIn();
			var context = service.ContextMain;
			foreach (var uuid in new[] { "c-101", "c-102" })
			{
				// Saving downloads the content; c-101 is checked with a binary file, c-102 with a
				// text file.
				var content = await new ContentSaveLogic(context).Execute(uuid, context.LoginInfo);
				var fs = await context.ContentFileSystemManager.CreateFileSystem(content, context.LoginInfo, context.Server);
				var file = uuid == "c-101" ? "img/photo.bin" : "prices.txt";
				var served = await http.GetByteArrayAsync(fs.GetRelativeUri(file));
				Assert.Equal(File.ReadAllBytes(Path.Combine(env.DataDir, "items", uuid, file)), served);
				// A path the content lacks must give 404.
				var missing = await http.GetAsync(fs.GetRelativeUri("missing.txt"));
				Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
				// The manifest built from the file system must carry the saved content's name.
				Assert.Equal(content.ContentName, (await fs.CreateManifest()).Name);
			}
		}

		[Fact]
		public async Task ServesContentsSavedAsFolders()
		{
			// A portal without an archive key sends plain zip packages, which are saved extracted.
			var portal = Path.Combine(env.DataDir, "portal.json");
			// Blanking the archive key before the service starts makes the portal deliver plain
			// zips. The edit must come first so that the started service reads the changed file.
			File.WriteAllText(portal, File.ReadAllText(portal).Replace("\"stub-archive-key\"", "\"\""));
			var service = await env.StartLoggedIn();
			var context = service.ContextMain;
			var content = await new ContentSaveLogic(context).Execute("c-102", context.LoginInfo);
			// Exactly one directory in the saved archive cache shows that the package was
			// extracted.
			Assert.Single(context.Settings.GetPathOfArchiveCacheSaved(context.LoginInfo.UserId, context.Server.Id).GetDirectories());
			var fs = await context.ContentFileSystemManager.CreateFileSystem(content, context.LoginInfo, context.Server);
			Assert.Equal(File.ReadAllBytes(Path.Combine(env.DataDir, "items", "c-102", "prices.txt")), await http.GetByteArrayAsync(fs.GetRelativeUri("prices.txt")));
			Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync(fs.GetRelativeUri("missing.txt"))).StatusCode);

			// Such a package, a plain zip, is served entry by entry while it is saved.
			var zip = Path.Combine(env.Dir, "package.zip");
			using (var archive = System.IO.Compression.ZipFile.Open(zip, System.IO.Compression.ZipArchiveMode.Create)) archive.CreateEntry("prices.txt");
			// The zip file is served entry by entry without being extracted.
			var zipFs = service.WebServer.CreateFileSystem(new FileInfo(zip));
			Assert.Equal(HttpStatusCode.OK, (await http.GetAsync(zipFs.GetRelativeUri("prices.txt"))).StatusCode);
			Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync(zipFs.GetRelativeUri("missing.txt"))).StatusCode);

			// An entry over the stream threshold is streamed, and the package is released after the reply.
			using (var archive = System.IO.Compression.ZipFile.Open(zip, System.IO.Compression.ZipArchiveMode.Update))
			using (var w = new StreamWriter(archive.CreateEntry("big.txt").Open())) w.Write(new string('x', 100));
			((Com.Pelvitia.Bspf.Lib.Service.Http.ZipFileRequestHandler)service.WebServer.RequestHandler).ThresholdLengthUseStream = 10;
			var big = new Uri(zipFs.GetRelativeUri("big.txt"));
			// A raw socket with a bare request lets the test read until the server closes the
			// connection.
			using (var tcp = new System.Net.Sockets.TcpClient(big.Host, big.Port))
			{
				var request = System.Text.Encoding.ASCII.GetBytes("GET " + big.PathAndQuery + " HTTP/1.1\r\n\r\n");
				tcp.GetStream().Write(request, 0, request.Length);
				// The server closes the connection once it has disposed the reply.
				Assert.EndsWith(new string('x', 100), new StreamReader(tcp.GetStream()).ReadToEnd());
			}
			// Opening the zip with FileShare.None throws while the server still holds the file, so
			// success shows the package was released.
			File.Open(zip, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
		}

		[Fact]
		public async Task ServesHtmlAppsOnTheirOwnLoopbackHostsAndCommonMaterials()
		{
			var service = await env.StartLoggedIn();
			var context = service.ContextMain;
			// The common resources are updated first so that __static/css/common.css exists to be
			// served.
			await new CommonResourceLogic(new TopPageLogic(context)).Update();
			var content = await new ContentSaveLogic(context).Execute("c-101", context.LoginInfo);
			var fs = await context.ContentFileSystemManager.CreateFileSystem(content, context.LoginInfo, context.Server);
			var assign = context.PersistenceManager.ContentAssignManager.AssignHost(content);
			Assert.Equal("127.0.0.2", assign.HostName);

			var page = new Uri(fs.GetRelativeUri("index.html"));
			// The page's path from the main server is reused unchanged on the app's host and port.
			var onAppHost = "http://" + assign.HostName + ":" + assign.Port + page.PathAndQuery;
			Assert.Contains("Product app", await http.GetStringAsync(onAppHost));
			var css = "http://" + assign.HostName + ":" + assign.Port + new Uri(fs.GetRelativeUri("__static/css/common.css")).PathAndQuery;
			Assert.Contains("font-family", await http.GetStringAsync(css));
		}
	}
}
