// Stand-in for the CMS server ("Neo CMS" API v2) that the client talks to; the real server is not in the
// repository. It answers the client's requests with real work from a data folder (data/): users and
// their sessions, the portal and its tenants. Run: mono ServerStub.exe <port> <data folder> [<client port>].
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json.Linq;

namespace Stubs.Server
{
	public partial class StubServer : IDisposable
	{
		private readonly string dataDir;
		/// <summary>Browser sessions started by the login page: session id → login name.</summary>
		private readonly Dictionary<string, string> browserSessions = new Dictionary<string, string>();
		/// <summary>API sessions: access token → (login name, expiry).</summary>
		private readonly Dictionary<string, Tuple<string, DateTime>> tokens = new Dictionary<string, Tuple<string, DateTime>>();

		public int Port { get; private set; }

		public string Origin { get { return "http://[::1]:" + Port; } }

		/// <summary>The port of the client's local web server (its PortOfHttpFilesystem), which serves cordova.js.</summary>
		public int ClientPort { get; private set; }

		public StubServer(int port, string dataDir, int clientPort = 30080)
		{
			Port = port;
			this.dataDir = dataDir;
			ClientPort = clientPort;
		}

		public static void Main(string[] args)
		{
			var dir = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
			using (var server = new StubServer(args.Length > 0 ? int.Parse(args[0]) : 8080, dir, args.Length > 2 ? int.Parse(args[2]) : 30080))
			{
				server.Start();
				Console.WriteLine("Stub server on " + server.Origin + " with data " + dir + "; Enter stops it.");
				Console.ReadLine();
			}
		}

		/// <summary>Ends every API session of a user (as an administrator would).</summary>
		public void RevokeTokens(string login)
		{
			lock (tokens)
			{
				foreach (var t in tokens.Where(t => t.Value.Item1 == login).Select(t => t.Key).ToList()) tokens.Remove(t);
			}
		}

		private JObject Portal { get { return JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "portal.json"))); } }

		private JArray Users { get { return JArray.Parse(File.ReadAllText(Path.Combine(dataDir, "users.json"))); } }

		private JObject FindUser(string login)
		{
			return Users.OfType<JObject>().FirstOrDefault(u => (string)u["login"] == login);
		}

		private void Serve(StubContext c)
		{
			try
			{
				var path = c.Request.Url.AbsolutePath.TrimEnd('/');
				var method = c.Request.HttpMethod;
				if (path == "/login") ServeLogin(c, method);
				else if (path == "/api/v2" && method == "GET") ServeIdentity(c);
				else if (path == "/api/v2/session" && method == "POST") ServeCreateSession(c);
				else if (path == "/public/search" || path == "/public/account/edit") ServePublic(c, path);
				else if (path.StartsWith("/api/v2/"))
				{
					var login = Authorize(c);
					if (login == null) Reply(c, 401, "unauthorized");
					else ServeApi(c, method, path.Substring("/api/v2/".Length), FindUser(login));
				}
				else if (!ServeOther(c, method, path)) Reply(c, 404, "not found");
			}
			catch (Exception e)
			{
				try { Reply(c, 500, e.Message); } catch { }
			}
		}

		private void ServeLogin(StubContext c, string method)
		{
			if (method == "GET")
			{
				// requestLogin is the page's entry for the client's auto-login.
				ReplyHtml(c, 200, "<html><head><script>function requestLogin(login, password) { var f = document.forms[0]; "
					+ "f.login.value = login; f.password.value = password; f.submit(); }</script></head><body><form method=\"post\" action=\"/login\">"
					+ "<input name=\"login\"><input name=\"password\" type=\"password\"><button>Login</button></form></body></html>");
				return;
			}
			var form = ReadForm(c);
			var user = FindUser(form["login"]);
			if (user == null || (string)user["password"] != form["password"]
				|| DateTime.Parse((string)user["valid_period_start"]) > DateTime.Now || DateTime.Parse((string)user["valid_period_end"]) < DateTime.Now)
			{
				ReplyHtml(c, 401, "<html><body>Login failed.</body></html>");
				return;
			}
			var sessionId = NewId();
			lock (browserSessions) browserSessions[sessionId] = (string)user["login"];
			c.Response.AppendHeader("Set-Cookie", "_session_id=" + sessionId + "; path=/");
			// The page hands the session to the client, which then opens its API session, downloads the top
			// page and finishes the login.
			ReplyHtml(c, 200, "<html><head><script src=\"http://127.0.0.1:" + ClientPort + "/local/js/lib/v3.0/cordova.js\"></script><script>"
				+ "function bspf(action, argument, done) { cordova.exec(done, null, 'Bspf', action, [JSON.stringify({ method: action, argument: argument })]); }"
				+ "document.addEventListener('deviceready', function () { bspf('bspfInit', { afterLoggedIn: true, sessionId: '" + sessionId + "', isLocal: false }, "
				+ "function (res) { if (res && res.result && res.result.user) bspf('downloadContent', { contentId: 'root', type: '001' }, "
				+ "function () { bspf('finishLogin', {}); }); }); });"
				+ "</script></head><body>Logged in.</body></html>");
		}

		/// <summary>The portal pages of the action bar's menus for the browser session's user: the contents search and the user's account.</summary>
		private void ServePublic(StubContext c, string path)
		{
			var cookie = (c.Request.Headers["Cookie"] ?? "").Split(';').Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("_session_id="));
			var user = SessionUser(cookie?.Substring("_session_id=".Length));
			if (user == null)
			{
				ReplyHtml(c, 401, "<html><body>Please log in.</body></html>");
				return;
			}
			var body = new StringBuilder("<html><body>");
			if (path == "/public/search")
			{
				body.Append("<ul>");
				foreach (var m in SearchContents(HttpUtility.ParseQueryString(c.Request.Url.Query))["result"]["contents"])
				{
					body.Append("<li>").Append(HttpUtility.HtmlEncode((string)m["name"])).Append("</li>");
				}
				body.Append("</ul>");
			}
			else
			{
				body.Append("<p>").Append(HttpUtility.HtmlEncode((string)user["name"])).Append("</p><p>").Append(HttpUtility.HtmlEncode((string)user["email"])).Append("</p>");
			}
			ReplyHtml(c, 200, body.Append("</body></html>").ToString());
		}

		private void ServeIdentity(StubContext c)
		{
			var portal = Portal;
			c.Response.AppendHeader("X-Neo-V8-Mobile-Portal", Origin);
			ReplyJson(c, 200, new JObject { ["id"] = portal["id"], ["host"] = Origin, ["name"] = portal["name"], ["sso_target_url"] = Origin + "/login" });
		}

		private void ServeCreateSession(StubContext c)
		{
			var user = SessionUser(ReadForm(c)["session_id"]);
			if (user == null)
			{
				Reply(c, 401, "unknown session");
				return;
			}
			var login = (string)user["login"];
			var portal = Portal;
			string token;
			lock (tokens)
			{
				foreach (var t in tokens.Where(t => t.Value.Item2 < DateTime.Now).Select(t => t.Key).ToList()) tokens.Remove(t);
				if (tokens.Count >= (int)portal["max_sessions"])
				{
					Reply(c, 429, "too many sessions");
					return;
				}
				token = NewId();
				tokens[token] = Tuple.Create(login, DateTime.Now.AddSeconds((int)portal["session_seconds"]));
			}
			var tenant = Tenant(portal, user);
			ReplyJson(c, 200, new JObject
			{
				["access_token"] = token,
				["credentials"] = Digest(login + ":" + (string)user["password"]),
				["expires_in"] = portal["session_seconds"],
				["user"] = new JObject
				{
					["id"] = user["id"], ["login"] = login, ["name"] = user["name"], ["state"] = user["state"],
					["name_kana"] = user["name_kana"], ["email"] = user["email"],
					["valid_period_start"] = user["valid_period_start"], ["valid_period_end"] = user["valid_period_end"],
					["user_attributes"] = new JArray(), ["role"] = user["role"], ["group"] = user["group"],
					["tenant"] = tenant.DeepClone(),
					["tags"] = user["tags"],
				},
			});
		}

		private void ServeApi(StubContext c, string method, string path, JObject user)
		{
			if (path == "session" && method == "DELETE")
			{
				lock (tokens) tokens.Remove(Token(c));
				Reply(c, 204, null);
			}
			else if (path == "settings" && method == "GET")
			{
				var portal = Portal;
				var current = PortalJson(portal, Tenant(portal, user));
				ReplyJson(c, 200, new JObject { ["current_portal"] = current, ["portals"] = new JArray(current) });
			}
			else if (!ServeContents(c, method, path, user))
			{
				Reply(c, 404, "not found");
			}
		}

		private JObject PortalJson(JObject portal, JObject tenant)
		{
			var attributes = (JObject)tenant.DeepClone();
			attributes.Remove("id");
			attributes["current_tenant_id"] = tenant["id"];
			return new JObject
			{
				["id"] = portal["id"], ["name"] = portal["name"], ["host"] = Origin, ["archive_key"] = portal["archive_key"],
				["is_available_only_after_login"] = portal["is_available_only_after_login"], ["attributes"] = attributes,
			};
		}

		private static JObject Tenant(JObject portal, JObject user)
		{
			return portal["tenants"].OfType<JObject>().First(t => (string)t["id"] == (string)user["tenant"]);
		}

		/// <summary>The user of a browser session that the login page started, else null.</summary>
		private JObject SessionUser(string sessionId)
		{
			string login;
			lock (browserSessions) browserSessions.TryGetValue(sessionId ?? "", out login);
			return login == null ? null : FindUser(login);
		}

		/// <summary>The login of a valid bearer token, else null.</summary>
		private string Authorize(StubContext c)
		{
			lock (tokens)
			{
				Tuple<string, DateTime> t;
				return tokens.TryGetValue(Token(c) ?? "", out t) && t.Item2 > DateTime.Now ? t.Item1 : null;
			}
		}

		private static string Token(StubContext c)
		{
			var auth = c.Request.Headers["Authorization"];
			return auth != null && auth.StartsWith("Bearer ") ? auth.Substring(7) : null;
		}

		/// <summary>The digest the client keeps for offline login: SHA-256 of the text, lower-case hex.</summary>
		private static string Digest(string text)
		{
			using (var sha = SHA256.Create())
			{
				return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
			}
		}

		private static string NewId() { return Guid.NewGuid().ToString("N"); }

		private static System.Collections.Specialized.NameValueCollection ReadForm(StubContext c)
		{
			using (var r = new StreamReader(c.Request.InputStream, Encoding.UTF8))
			{
				return HttpUtility.ParseQueryString(r.ReadToEnd());
			}
		}

		private static string ReadBody(StubContext c)
		{
			using (var r = new StreamReader(c.Request.InputStream, Encoding.UTF8)) return r.ReadToEnd();
		}

		private static void Reply(StubContext c, int status, string text, string type = "text/plain")
		{
			c.Response.StatusCode = status;
			var data = Encoding.UTF8.GetBytes(text ?? "");
			if (status != 204 && status != 304)
			{
				c.Response.ContentType = type + "; charset=utf-8";
				c.Response.OutputStream.Write(data, 0, data.Length);
			}
			c.Response.Close();
		}

		private static void ReplyHtml(StubContext c, int status, string html) { Reply(c, status, html, "text/html"); }

		private static void ReplyJson(StubContext c, int status, JToken json) { Reply(c, status, json.ToString(Newtonsoft.Json.Formatting.None), "application/json"); }

		private static void ReplyFile(StubContext c, string file, string type, string etag = null)
		{
			c.Response.StatusCode = 200;
			c.Response.ContentType = type;
			if (etag != null) c.Response.AppendHeader("ETag", "\"" + etag + "\"");
			var data = File.ReadAllBytes(file);
			c.Response.OutputStream.Write(data, 0, data.Length);
			c.Response.Close();
		}
	}
}
