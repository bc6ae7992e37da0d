// Stand-in for the CMS server: its content requests (see StubServer.cs). Every folder and content is a
// folder of data/items named by its uuid ("f-1", "c-101") with its demeter_manifest.json; packages are
// built from it on request, as epkg with the portal's archive key (zip when the portal has none).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;

namespace Stubs.Server
{
	public partial class StubServer
	{
		private string ItemsDir { get { return Path.Combine(dataDir, "items"); } }

		/// <summary>Content requests of an authorized user; false when the path is not one of them.</summary>
		private bool ServeContents(StubContext c, string method, string path, JObject user)
		{
			string[] parts = path.Split('/');
			if (method == "GET" && parts.Length == 2 && (parts[0] == "folders" || parts[0] == "contents") && parts[1].EndsWith(".zip"))
			{
				var id = parts[1].Substring(0, parts[1].Length - 4);
				ServePackage(c, (parts[0] == "folders" ? "f-" : "c-") + id, true);
			}
			else if (method == "GET" && (path == "common_materials.zip" || path == "new_arrivals.zip"))
			{
				ServePackage(c, "f-" + path.Substring(0, path.Length - 4), path == "new_arrivals.zip");
			}
			else if (method == "POST" && path == "new_arrivals")
			{
				var resources = new JArray();
				foreach (var r in JObject.Parse(ReadBody(c))["resources"])
				{
					var id = (string)r["id"];
					var uuid = ItemUuid(id, (string)r["type"]);
					var item = uuid == null ? null : Manifest(uuid);
					if (item == null)
					{
						resources.Add(new JObject { ["id"] = id, ["type"] = r["type"], ["is_present"] = false, ["status"] = "404" });
					}
					else
					{
						item["is_present"] = true;
						item["status"] = "200";
						resources.Add(item);
					}
				}
				ReplyJson(c, 200, new JObject { ["resources"] = resources });
			}
			else if (method == "GET" && parts.Length == 3 && parts[0] == "folders" && parts[2] == "resource_counts")
			{
				var self = Manifest("f-" + parts[1]);
				if (self == null)
				{
					Reply(c, 404, "not found");
					return true;
				}
				var all = Descendants((long)self["id"]).ToList();
				ReplyJson(c, 200, new JObject
				{
					["total_size"] = all.Sum(m => (long)m["size"]),
					["self"] = self,
					["resources"] = new JArray(all),
				});
			}
			else if (method == "GET" && path == "messages")
			{
				var file = Path.Combine(dataDir, "messages.json");
				var etag = Etag(new[] { file }, dataDir);
				if (IfNoneMatch(c) == etag)
				{
					Reply(c, 304, null);
					return true;
				}
				var messages = JObject.Parse(File.ReadAllText(file));
				// Only the messages within their publishing period are answered.
				foreach (var m in messages["messages"].Where(m => DateTime.Parse((string)m["publish_start_time"]) > DateTime.Now
					|| DateTime.Parse((string)m["publish_end_time"]) < DateTime.Now).ToList()) m.Remove();
				messages["etag"] = etag;
				ReplyJson(c, 200, messages);
			}
			else if (method == "GET" && path == "contents.json")
			{
				ReplyJson(c, 200, SearchContents(HttpUtility.ParseQueryString(c.Request.Url.Query)));
			}
			else if (method == "POST" && parts.Length == 2 && (parts[0] == "htmlapp_logs" || parts[0] == "operation_logs") && parts[1] == "bulk_create")
			{
				StoreLogs(parts[0], (JArray)JObject.Parse(ReadBody(c))["logs"]);
				Reply(c, 201, "created");
			}
			else if (method == "POST" && path == "application_logs")
			{
				// Each application log sent is kept as it came, one file per upload.
				var dir = Path.Combine(dataDir, "logs", "application_logs");
				Directory.CreateDirectory(dir);
				File.WriteAllBytes(Path.Combine(dir, (string)user["login"] + "-" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".log"), ((MemoryStream)c.Request.InputStream).ToArray());
				Reply(c, 201, "created");
			}
			else
			{
				return false;
			}
			return true;
		}

		/// <summary>Requests outside the API (the self-update server); false when the path is not one of them.</summary>
		private bool ServeOther(StubContext c, string method, string path)
		{
			if (method != "POST" || path != "/update/index.act")
			{
				return false;
			}
			// The multipart part "requestData" holds the request XML.
			var body = ReadBody(c);
			var request = new System.Xml.XmlDocument { XmlResolver = null };
			request.LoadXml(body.Substring(body.IndexOf("<?xml"), body.IndexOf("</agentRequest>") - body.IndexOf("<?xml") + "</agentRequest>".Length));
			Func<string, string> value = name => request.SelectSingleNode("//data//*[local-name()='" + name + "']")?.InnerText;
			var command = request.SelectSingleNode("//rq_body/command_name").InnerText;
			var modulesDir = Path.Combine(dataDir, "modules");
			var modules = JArray.Parse(File.ReadAllText(Path.Combine(modulesDir, "modules.json")));
			var result = new StringBuilder();
			if (command == "GET_UPD_MODULE_LIST")
			{
				long current = long.Parse(value("version_no") ?? value("VersionNo") ?? "0");
				var package = value("package_name") ?? value("PackageName");
				foreach (var m in modules.Where(m => (long)m["version_no"] > current && (string)m["package_name"] == package))
				{
					var file = Path.Combine(modulesDir, "files", Path.GetFileName((string)m["file_name"]));
					string md5;
					using (var hash = MD5.Create()) md5 = string.Concat(hash.ComputeHash(File.ReadAllBytes(file)).Select(b => b.ToString("x2")));
					result.Append("<module>")
						.Append(Element("update_server_url", Origin + "/update/index.act")).Append(Element("update_version_no", (string)m["version_no"]))
						.Append(Element("package_name", package)).Append(Element("file_path", Path.GetFileName(file)))
						.Append(Element("file_name", (string)m["file_name"])).Append(Element("check_sum", md5))
						.Append(Element("file_size", new FileInfo(file).Length.ToString())).Append(Element("update_title", (string)m["update_title"]))
						.Append(Element("update_messeage", (string)m["update_message"])).Append("</module>");
				}
			}
			else if (command == "GET_MODULE")
			{
				var file = Path.Combine(modulesDir, "files", Path.GetFileName(value("file_path") ?? ""));
				if (File.Exists(file))
				{
					ReplyFile(c, file, "application/octet-stream");
					return true;
				}
				ReplyXml(c, 404, "");
				return true;
			}
			else if (command == "PUT_UPD_RESULT")
			{
				lock (this)
				{
					var results = UpdateResults;
					results.Add(new JObject { ["package_name"] = value("package_name"), ["version_no"] = value("version_no"), ["status"] = int.Parse(value("status")) });
					File.WriteAllText(Path.Combine(dataDir, "update_results.json"), results.ToString());
				}
			}
			ReplyXml(c, 200, result.ToString());
			return true;
		}

		/// <summary>The update results the client has reported.</summary>
		public JArray UpdateResults
		{
			get
			{
				var file = Path.Combine(dataDir, "update_results.json");
				return File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
			}
		}

		private static string Element(string name, string text)
		{
			return "<" + name + ">" + System.Security.SecurityElement.Escape(text ?? "") + "</" + name + ">";
		}

		private static void ReplyXml(StubContext c, int statusCode, string payload)
		{
			Reply(c, 200, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><responseData><rs_header><version>1.0</version></rs_header><rs_body><result><cmn>"
				+ Element("status_code", statusCode.ToString()) + "</cmn>" + payload + "</result></rs_body></responseData>", "application/xml");
		}

		/// <summary>The logs the client has sent, of one kind ("htmlapp_logs" or "operation_logs").</summary>
		public JArray StoredLogs(string kind)
		{
			var file = Path.Combine(dataDir, "logs", kind + ".json");
			lock (this) return File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
		}

		private void StoreLogs(string kind, JArray logs)
		{
			lock (this)
			{
				var all = StoredLogs(kind);
				foreach (var log in logs) all.Add(log);
				Directory.CreateDirectory(Path.Combine(dataDir, "logs"));
				File.WriteAllText(Path.Combine(dataDir, "logs", kind + ".json"), all.ToString());
			}
		}

		private void ServePackage(StubContext c, string uuid, bool encrypted)
		{
			var manifest = Manifest(uuid);
			if (manifest == null)
			{
				Reply(c, 404, "not found");
				return;
			}
			var etag = (string)manifest["etag"];
			if (IfNoneMatch(c) == etag)
			{
				Reply(c, 304, null);
				return;
			}
			var dir = Path.Combine(ItemsDir, uuid);
			var entries = Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
				.Where(f => Path.GetFileName(f) != "demeter_manifest.json")
				.ToDictionary(f => f.Substring(dir.Length + 1).Replace('\\', '/'), File.ReadAllBytes);
			entries["demeter_manifest.json"] = Encoding.UTF8.GetBytes(manifest.ToString());
			var archiveKey = (string)Portal["archive_key"];
			var file = Path.GetTempFileName();
			try
			{
				if (encrypted && !string.IsNullOrEmpty(archiveKey))
				{
					EpkgPackager.Pack(entries, archiveKey, file);
				}
				else
				{
					File.Delete(file);
					using (var zip = ZipFile.Open(file, ZipArchiveMode.Create))
					{
						foreach (var e in entries)
						{
							using (var s = zip.CreateEntry(e.Key).Open()) s.Write(e.Value, 0, e.Value.Length);
						}
					}
				}
				ReplyFile(c, file, "application/zip", etag);
			}
			finally
			{
				File.Delete(file);
			}
		}

		/// <summary>The uuid of an item by its CMS id and type code; null when there is none.</summary>
		private string ItemUuid(string id, string type)
		{
			var folder = type == "000" || type == "001" || type == "301";
			foreach (var uuid in type == null ? new[] { "c-" + id, "f-" + id } : new[] { (folder ? "f-" : "c-") + id })
			{
				if (Directory.Exists(Path.Combine(ItemsDir, uuid))) return uuid;
			}
			return null;
		}

		/// <summary>The manifest of an item as the server sends it: etag, size and, for a folder, its children.</summary>
		private JObject Manifest(string uuid)
		{
			var dir = Path.Combine(ItemsDir, uuid);
			var file = Path.Combine(dir, "demeter_manifest.json");
			if (!File.Exists(file)) return null;
			var manifest = JObject.Parse(File.ReadAllText(file));
			var files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
			manifest["etag"] = Etag(files, dir);
			manifest["size"] = files.Sum(f => new FileInfo(f).Length);
			manifest["is_encrypted"] = !string.IsNullOrEmpty((string)Portal["archive_key"]);
			if ((string)manifest["type"] == "000")
			{
				manifest["resources"] = new JArray(Children((long)manifest["id"]).ToArray());
			}
			return manifest;
		}

		private IEnumerable<JObject> Children(long folderId)
		{
			return Directory.GetDirectories(ItemsDir).Select(Path.GetFileName).Where(u => u.StartsWith("f-") || u.StartsWith("c-"))
				.Select(u => Tuple.Create(u, JObject.Parse(File.ReadAllText(Path.Combine(ItemsDir, u, "demeter_manifest.json")))))
				.Where(t => (long?)t.Item2["parent_id"] == folderId && (long)t.Item2["id"] != folderId)
				.Select(t => Manifest(t.Item1));
		}

		private IEnumerable<JObject> Descendants(long folderId)
		{
			foreach (var child in Children(folderId))
			{
				yield return child;
				if ((string)child["type"] == "000")
				{
					foreach (var d in Descendants((long)child["id"])) yield return d;
				}
			}
		}

		/// <summary>contents.json: contents by id or code, by the id or code of their folder, and by category.</summary>
		private JObject SearchContents(System.Collections.Specialized.NameValueCollection query)
		{
			var codes = (query["contents_id_code"] ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			var folder = query["folder_id_code"];
			var category = query["category_id_code"];
			var found = new JArray();
			foreach (var uuid in Directory.GetDirectories(ItemsDir).Select(Path.GetFileName).Where(u => u.StartsWith("c-")))
			{
				var m = Manifest(uuid);
				var parent = Manifest("f-" + m["parent_id"]);
				var attributes = m["attributes"] as JObject ?? new JObject();
				if (codes.Length > 0 && !codes.Contains((string)m["id"]) && !codes.Contains((string)m["code"])) continue;
				if (folder != null && (parent == null || (folder != (string)parent["id"] && folder != (string)parent["code"]))) continue;
				if (category != null && category != (string)attributes["category_id"] && category != (string)attributes["category_code"]) continue;
				found.Add(new JObject
				{
					["id"] = m["id"], ["code"] = m["code"], ["name"] = m["name"], ["type"] = m["type"],
					["folder_id"] = parent?["id"], ["folder_code"] = parent?["code"], ["folder_name"] = parent?["name"],
					["category_id"] = attributes["category_id"], ["category_code"] = attributes["category_code"],
					["updated_at"] = m["modified_at"], ["is_downloadable"] = (bool?)m["is_downloadable"] == false ? 0 : 1,
					["retention_period"] = m["retention_period"], ["size"] = m["size"],
				});
			}
			return new JObject { ["status"] = "200", ["errors"] = new JArray(), ["result"] = new JObject { ["count"] = found.Count, ["contents"] = found } };
		}

		private static string IfNoneMatch(StubContext c)
		{
			var value = c.Request.Headers["If-None-Match"];
			return value == null ? null : value.Trim('"');
		}

		/// <summary>A hash of the files' names and bytes.</summary>
		private static string Etag(IEnumerable<string> files, string root)
		{
			using (var sha = SHA1.Create())
			{
				foreach (var f in files.OrderBy(f => f, StringComparer.Ordinal))
				{
					var name = Encoding.UTF8.GetBytes(f.Substring(root.Length));
					sha.TransformBlock(name, 0, name.Length, null, 0);
					var data = File.ReadAllBytes(f);
					sha.TransformBlock(data, 0, data.Length, null, 0);
				}
				sha.TransformFinalBlock(new byte[0], 0, 0);
				return string.Concat(sha.Hash.Take(8).Select(b => b.ToString("x2")));
			}
		}
	}
}
