// Stand-in for the CMS server: the small HTTP/1.1 server it runs on (one request per connection), bound
// to the IPv6 loopback address [::1]. The client counts hosts named 127.* or localhost as its own local
// server, so the stand-in must be reached under another loopback name; Mono's HttpListener cannot
// serve [::1].
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs.Server
{
	public class StubContext
	{
		public StubRequest Request { get; private set; }
		public StubResponse Response { get; private set; }

		internal StubContext(TcpClient client)
		{
			var stream = client.GetStream();
			Request = new StubRequest(stream);
			Response = new StubResponse(client);
		}
	}

	public class StubRequest
	{
		public string HttpMethod { get; private set; }
		public Uri Url { get; private set; }
		public NameValueCollection Headers { get; private set; }
		public Stream InputStream { get; private set; }

		internal StubRequest(Stream stream)
		{
			var requestLine = ReadLine(stream).Split(' ');
			HttpMethod = requestLine[0];
			Headers = new NameValueCollection();
			string line;
			while ((line = ReadLine(stream)).Length > 0)
			{
				int colon = line.IndexOf(':');
				Headers.Add(line.Substring(0, colon).Trim(), line.Substring(colon + 1).Trim());
			}
			Url = new Uri("http://" + Headers["Host"] + requestLine[1]);
			// Unlike HttpListener, which decodes chunked request bodies, this stub reads the body
			// in full and only by Content-Length, so a chunked body comes out as an empty stream.
			var body = new byte[int.Parse(Headers["Content-Length"] ?? "0")];
			for (int read = 0; read < body.Length;)
			{
				int n = stream.Read(body, read, body.Length - read);
				if (n <= 0) break;
				read += n;
			}
			InputStream = new MemoryStream(body);
		}

		private static string ReadLine(Stream stream)
		{
			var sb = new StringBuilder();
			int b;
			while ((b = stream.ReadByte()) >= 0 && b != '\n')
			{
				if (b != '\r') sb.Append((char)b);
			}
			return sb.ToString();
		}
	}

	public class StubResponse
	{
		private readonly TcpClient client;
		private readonly StringBuilder headers = new StringBuilder();

		public int StatusCode { get; set; } = 200;
		public string ContentType { get; set; }
		public MemoryStream OutputStream { get; private set; } = new MemoryStream();

		internal StubResponse(TcpClient client) { this.client = client; }

		public void AppendHeader(string name, string value) { headers.Append(name).Append(": ").Append(value).Append("\r\n"); }

		/// <summary>Sends the status line, headers and body, then closes the connection.</summary>
		public void Close()
		{
			// Unlike HttpListener, whose OutputStream writes to the connection and which can keep
			// it alive, this stub buffers the whole body, sends it with a Content-Length and
			// always closes the connection.
			using (client)
			{
				var head = "HTTP/1.1 " + StatusCode + " " + ((HttpStatusCode)StatusCode) + "\r\n" + headers
					+ (ContentType != null ? "Content-Type: " + ContentType + "\r\n" : "")
					+ "Content-Length: " + OutputStream.Length + "\r\nConnection: close\r\n\r\n";
				var stream = client.GetStream();
				var data = Encoding.ASCII.GetBytes(head);
				stream.Write(data, 0, data.Length);
				OutputStream.WriteTo(stream);
				stream.Flush();
			}
		}
	}

	public partial class StubServer
	{
		private TcpListener listener;

		public void Start()
		{
			listener = new TcpListener(IPAddress.IPv6Loopback, Port);
			listener.Start();
			new Thread(() =>
			{
				while (true)
				{
					TcpClient client;
					try
					{
						client = listener.AcceptTcpClient();
					}
					catch (Exception)
					{
						return;
					}
					ThreadPool.QueueUserWorkItem(_ =>
					{
						try { Serve(new StubContext(client)); } catch { client.Close(); }
					});
				}
			}) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			listener?.Stop();
		}
	}
}
