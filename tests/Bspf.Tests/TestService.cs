using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Com.Pelvitia.Bspf.Lib;
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Cms.Impl;
using Com.Pelvitia.Bspf.Lib.Cordova;
using Com.Pelvitia.Bspf.Lib.Cordova.Plugin;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Service;
using Com.Pelvitia.Cordova.Lib;
using Com.Velvitia.Tools.Bspf.App.Service;
using Stubs.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bspf.Tests
{
	/// <summary>
	/// The client's service as the program builds it, over the app's own settings, with a recording
	/// browser in each context.
	/// </summary>
	internal class TestService : BspfService
	{
		protected override IBspfSettings CreateSettingDto()
		{
			return new AppBspfService.AppBspfSettingDto();
		}

		public override IWebViewManager CreateWebViewManager(IBspfContext context)
		{
			var manager = (Win8WebViewManagerImpl)base.CreateWebViewManager(context);
			manager.Browser = new TestBrowser(context);
			return manager;
		}

		public TestBrowser Browser { get { return (TestBrowser)((Win8WebViewManagerImpl)ContextMain.WebViewManager).Browser; } }

		public readonly List<BspfMessageArgs> Messages = new List<BspfMessageArgs>();

		public TestService()
		{
			OnBspfMessage += (s, e) => { lock (Messages) Messages.Add(e); };
		}

		public bool HasMessage(string id)
		{
			lock (Messages) return Messages.Any(m => m.MessageId == id);
		}
	}

	/// <summary>
	/// A browser that records the scripts it is sent; the bridge is built as BspfWebView builds it.
	/// </summary>
	internal class TestBrowser : IBspfWebBrowser
	{
		public readonly List<string> Scripts = new List<string>();
		public readonly NativeScriptInterface ScriptInterface;

		public TestBrowser(IBspfContext context)
		{
			Context = context;
			ScriptInterface = new NativeScriptInterface(this, context);
			ScriptInterface.NativeExecution = new NativeExecution(this, new BspfCommandFactory(ScriptInterface));
		}

		/// <summary>Runs a page's command and waits for the script that answers its callback.</summary>
		public string Call(string service, string action, string argumentJson, int seconds = 20)
		{
			var callbackId = service + Guid.NewGuid().ToString("N");
			var args = Newtonsoft.Json.JsonConvert.SerializeObject(new[] { argumentJson });
			ScriptInterface.Notify(service + "/" + action + "/" + callbackId + "/" + args);
			return WaitFor(callbackId, seconds);
		}

		/// <summary>Waits for the first script that names the text (a callback).</summary>
		public string WaitFor(string text, int seconds = 20)
		{
			var end = DateTime.Now.AddSeconds(seconds);
			while (DateTime.Now < end)
			{
				lock (Scripts)
				{
					var script = Scripts.FirstOrDefault(s => s.Contains(text));
					if (script != null) return script;
				}
				Thread.Sleep(20);
			}
			throw new TimeoutException("No script names " + text);
		}

		public void ExecScript(string script) { lock (Scripts) Scripts.Add(script); }
		public void PostMessage(string id, object data = null) { Context.Service.SendBspfMessage(BspfMessageArgs.CreateCordovaMessage(Context, id, data)); }
		public IBspfContext Context { get; private set; }
		public Uri Url { get; private set; }
		public bool CanGoBack { get { return false; } }
		public bool CanGoForward { get { return false; } }
		public bool GoBack() { return false; }
		public bool GoForward() { return false; }
		public void ClearHistory() { }
		public void Navigate(string url) { Url = new Uri(url); IsLoadCompleted = true; }
		public void Reload() { }
		public bool IsLoadCompleted { get; private set; }
		public BspfCookieManager CookieManager { get { return Context.Service.CookieManager; } }
		public void ShowLoading(bool loading = true) { }
		public readonly List<string> Viewed = new List<string>();
		public void OpenDocumentViewer(string url, Content c = null) { Viewed.Add(url); }
		public void OpenMediaViewer(string url, Content c = null) { Viewed.Add(url); }
		public string GetCookiesHttpOnly(string uri) { return ""; }
		public void CloseBrowserSession() { }
		public List<string> getHistoryUris() { return new List<string>(); }
		public void ForceReload() { }
		public SecureLocalStoragePlugin SlsPlugin { get; set; }
	}

	/// <summary>
	/// A temporary home for the client's files, the stand-in server over a copy of its data, and the
	/// app's settings pointing at it.
	/// </summary>
	public class TestEnvironment : IDisposable
	{
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "bspf-" + Guid.NewGuid().ToString("N"));
		public readonly string DataDir;
		public readonly StubServer Server;
		internal TestService Service { get; private set; }

		/// <summary>
		/// The client reads its version and its assets beside its entry assembly; a test domain has none,
		/// so this test program (built beside the client's files) is made the entry assembly.
		/// </summary>
		static TestEnvironment()
		{
			if (System.Reflection.Assembly.GetEntryAssembly() == null)
			{
				AppDomain.CurrentDomain.ExecuteAssembly(typeof(TestEnvironment).Assembly.Location);
			}
		}

		/// <summary>Entry point that only serves as the entry assembly (see the static constructor).</summary>
		public static void Main()
		{
		}

		public TestEnvironment()
		{
			Directory.CreateDirectory(Dir); if (Environment.GetEnvironmentVariable("BSPF_TEST_LOG") != null) log4net.Config.BasicConfigurator.Configure();
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Dir, "config"));
			DataDir = Path.Combine(Dir, "server");
			CopyDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"), DataDir);
			Server = new StubServer(FreePort(), DataDir);
			Server.Start();
			var settings = Com.Pelvitia.Bspf.Properties.Settings.Default;
			settings.Reset();
			settings.UrlBaseOfServer = "[{\"id\":1,\"url\":\"" + Server.Origin + "\",\"selected\":true}]";
			settings.PortOfHttpFilesystem = FreePort();
		}

		/// <summary>Starts the service and, as the main window does, its local web server.</summary>
		internal TestService Start()
		{
			Service = new TestService();
			Service.WebServer.Start();
			return Service;
		}

		/// <summary>Logs a user in as the server's login page and the page's calls do.</summary>
		internal string Login(string login, string password)
		{
			var sessionId = LoginPage(login, password);
			Service.Browser.Navigate(Server.Origin + "/public");
			var script = Service.Browser.Call("Bspf", "bspfInit", "{\"argument\":{\"afterLoggedIn\":true,\"sessionId\":\"" + sessionId + "\",\"isLocal\":false}}");
			// As the login page does, a logged-in user's top page is downloaded and the login finished.
			if (script.Contains("\"user\":{"))
			{
				Service.Browser.Call("Bspf", "downloadContent", "{\"argument\":{\"contentId\":\"root\",\"type\":\"001\"}}");
				Service.Browser.Call("Bspf", "finishLogin", "{\"argument\":{}}");
			}
			// The login starts a content status update in the background; it is let finish first.
			Thread.Sleep(500);
			while (Service.ContentStatusUpdateDaemon.CurrentTask != null) Thread.Sleep(50);
			return script;
		}

		/// <summary>
		/// Starts the service, checks the connection and logs alice in.
		/// </summary>
		internal async Task<TestService> StartLoggedIn()
		{
			Start();
			await Service.UpdateConnectability(false);
			await LoginQuietly("alice", "alice-pass");
			return Service;
		}

		/// <summary>
		/// Logs a user in with the session of the server's login page as bspfInit does, without the
		/// content status update that bspfInit then starts in the background.
		/// </summary>
		internal async Task LoginQuietly(string login, string password)
		{
			var context = Service.ContextMain;
			await context.TaskManager.ExecuteLoginInfoUpdate(new BspfCookieDto { Key = "_session_id", Value = LoginPage(login, password), Origin = Server.Origin });
			Assert.True(context.LoginInfo.IsLoggedIn);
		}

		public string LoginPage(string login, string password)
		{
			var request = (HttpWebRequest)WebRequest.Create(Server.Origin + "/login");
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			using (var w = new StreamWriter(request.GetRequestStream())) w.Write("login=" + login + "&password=" + password);
			using (var response = (HttpWebResponse)request.GetResponse())
			{
				return response.Headers["Set-Cookie"].Split(';')[0].Split('=')[1];
			}
		}

		public static int FreePort()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			var port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		public static void CopyDirectory(string from, string to)
		{
			foreach (var d in Directory.GetDirectories(from, "*", SearchOption.AllDirectories)) Directory.CreateDirectory(d.Replace(from, to));
			Directory.CreateDirectory(to);
			foreach (var f in Directory.GetFiles(from, "*", SearchOption.AllDirectories)) File.Copy(f, f.Replace(from, to), true);
		}

		public void Dispose()
		{
			Service?.Dispose();
			Server.Dispose();
			try { Directory.Delete(Dir, true); } catch { }
		}
	}
}
