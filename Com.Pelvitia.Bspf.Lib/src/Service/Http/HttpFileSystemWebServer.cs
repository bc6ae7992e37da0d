using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Cms.Impl;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib.Service.Http
{
    public class HttpFileSystemWebServer : IDisposable
    {
        /// <summary>
        /// Size of each read chunk in the Socket handler; a request larger than this is gathered
        /// over several reads into one MemoryStream.
        /// </summary>
        const int BUFFER_SIZE = 8192;
        static readonly ILog Logger = LogManager.GetLogger(typeof(HttpFileSystemWebServer));
        /// <summary>
        /// Body of every 404 reply; ReplyNotFound takes its Content-Length from this array's byte
        /// count.
        /// </summary>
        protected static readonly byte[] BODY_NOTFOUND = Encoding.UTF8.GetBytes("Not Found");

        protected readonly TcpListener SocketListener;

        /// <summary>
        /// Listeners of the loopback hosts 127.0.0.2 to 127.0.0.100, on which each HTML application is
        /// served from a host of its own (see SqliteContentAssignManagerImpl).
        /// </summary>
        protected readonly IList<TcpListener> AppHostListeners;

        public readonly int Port;

        /// <summary>
        /// Checked by every accept loop before each accept; Dispose sets it to false so the loops
        /// end.
        /// </summary>
        private bool _running;

        private Task _listenTask;

        /// <summary>
        /// The constructor hands this same instance to the request handler, so a path registered by
        /// CreateFileSystem can be resolved when its request comes in.
        /// </summary>
        public ScrambledPathInfoManager ScrambleManager { get; set; }

        public IBspfWebRequestHandler RequestHandler { get; set; }

        public string UrlOfLoginPage
        {
            get { return "http://127.0.0.1:" + Port + "/local/login.html"; }
        }

        public HttpFileSystemWebServer(int port = 30080, IBspfService service = null)
        {
            ScrambleManager = new ScrambledPathInfoManager();
            Port = port;
            // The handler gets a password resolver only if the service implements
            // IPasswordResolver; otherwise the `as` cast leaves it null.
            var handler = new ZipFileEncryptedRequestHandler
            {
                ScrambleManager = ScrambleManager,
                PasswordResolver = service as IPasswordResolver
            };
            if (service != null)
            {
                handler.CommonResourceManager.Settings = service.Setting;
            }
            RequestHandler = handler;
            SocketListener = new TcpListener(IPAddress.Loopback, port);
            // Range(2, 99) starts at 2 and yields 99 values, the last being 2 + 99 - 1 = 100, so
            // together with SocketListener there are 100 listeners on the same port.
            AppHostListeners = Enumerable.Range(2, 99).Select(i => new TcpListener(IPAddress.Parse("127.0.0." + i), port)).ToList();
        }

        public void Start()
        {
            _running = true;
            // Each listener (127.0.0.1 and the hosts of the HTML applications) accepts on a loop of
            // its own.
            foreach (var listener in new[] { SocketListener }.Concat(AppHostListeners))
            {
            // A backlog of 100 sets how many pending connections each listener queues before it
            // accepts them.
            listener.Start(100);
            _listenTask = Task.Run(async () =>
            {
                try
                {
                    while (_running)
                    {
                        try
                        {
                            Socket client = await listener.AcceptSocketAsync();
                            if (client == null) continue;
#pragma warning disable CS4014 // この呼び出しを待たないため、現在のメソッドの実行は、呼び出しが完了する前に続行します
                            // The call is not awaited, so the loop goes straight back to accepting
                            // while this request is handled concurrently.
                            ProcessRequestAsync(client);
#pragma warning restore CS4014 // この呼び出しを待たないため、現在のメソッドの実行は、呼び出しが完了する前に続行します
                        }
                        catch (SocketException ex)
                        {
                            // A socket error whose message mentions WSACancelBlockingCall is not
                            // logged; any other socket error is logged as a warning and the loop
                            // keeps accepting.
                            if (ex.Message == null || !ex.Message.Contains("WSACancelBlockingCall"))
                            {
                                Logger.Warn("Socket Error.", ex);
                            }
                        }
                    }
                }
                catch (ObjectDisposedException)
                {
                    // do nothing
                }
                catch (Exception e)
                {
                    Logger.Error("Error", e);
                }
            });
            }
        }

        public void Dispose()
        {
            try
            {
                // The flag is cleared before the listeners are stopped, so a loop that wakes up
                // from a stopped accept exits instead of accepting again.
                _running = false;
                SocketListener.Stop();
                foreach (var listener in AppHostListeners) listener.Stop();
            }
            catch
            {
                // do nothing.
            }
            Logger.Info("Stop webserver done.");
        }
        /// <summary>
        /// Polls at most five times with a 20 ms sleep each, about 100 ms in all, and stops early
        /// as soon as data has arrived.
        /// </summary>
        protected virtual async Task WaitForReadable(NetworkStream stream)
        {
            for (int i = 0; i < 5; i++)
            {
                System.Threading.Thread.Sleep(20);
                await stream.FlushAsync();
                if (stream.DataAvailable) break;
            }
        }
        protected virtual async Task ProcessRequestAsync(Socket client) 
        {
            // NetworkStream takes ownership of the socket, so disposing the stream closes it; the
            // finally block closes it again and ignores any error.
            Debug.Assert(client.RemoteEndPoint != null, "client.RemoteEndPoint != null");
            try
            {
                // HttpRequestMessageにパースし、ファイルをレスポンスとして返す。
                using (var stream = new NetworkStream(client, ownsSocket: true))
                {
                    // The request bytes may not have arrived yet when the socket is accepted, so
                    // the handler checks, flushes, checks again and then waits briefly before
                    // reading.
                    if (!stream.DataAvailable)
                    {
                        await stream.FlushAsync();
                        if (!stream.DataAvailable)
                        {
                            await this.WaitForReadable(stream);
                        }
                    }
                    var sb = new StringBuilder();
                    var byteBuffer = new byte[BUFFER_SIZE];
                    byte[] reqBytes;
                    using (var ms = new MemoryStream())
                    {
                        if (stream.DataAvailable)
                        {
                            // Reads continue only while more data is available right now, so a
                            // request that arrives in pieces with a gap between them is cut off at
                            // the gap.
                            var bytesRead = stream.Read(byteBuffer, 0, byteBuffer.Length);
                            while (bytesRead > 0)
                            {
                                ms.Write(byteBuffer, 0, bytesRead);

                                if (!stream.DataAvailable) break;
                                bytesRead = stream.Read(byteBuffer, 0, byteBuffer.Length);
                            }
                        }
                        ms.Flush();
                        reqBytes = ms.ToArray();
                    }
                    // If nothing arrived at all, reqBytes is empty, the string is empty, and
                    // Respond sends a 404.
                    var reqString = Encoding.UTF8.GetString(reqBytes);
                    await Respond(stream, reqString);
                }
            }
            catch (Exception e)
            {
                Logger.Error("UnexpectedError has ouccrred. (" + e.Message + ")" + Environment.NewLine + e.StackTrace);
            }
            finally
            {
                try
                {
                    client.Close();
                }
                catch
                {
                    // do nothing.
                }
            }
        }

        /// <summary>
        /// Unlike the Socket overload, this one does nothing unless bytes are already available, so
        /// an idle connection is closed without any reply.
        /// </summary>
        protected virtual async Task ProcessRequestAsync(TcpClient client)
        {
            // HttpRequestMessageにパースし、ファイルをレスポンスとして返す。
            try
            {
                if (client.Available > 0)
                {
                    var sb = new StringBuilder();
                    using (var stream = client.GetStream())
                    {
                        // The buffer is sized to what is available at the start; later reads reuse
                        // it at that size.
                        var byteBuffer = new byte[client.Available];
                        byte[] reqBytes;
                        using (var ms = new MemoryStream())
                        {
                            var bytesRead = stream.Read(byteBuffer, 0, byteBuffer.Length);
                            while (bytesRead > 0)
                            {
                                ms.Write(byteBuffer, 0, bytesRead);

                                if (client.Available <= 0) break;
                                bytesRead = stream.Read(byteBuffer, 0, byteBuffer.Length);
                            }
                            ms.Flush();
                            reqBytes = ms.ToArray();
                        }
                        await Respond(stream, Encoding.UTF8.GetString(reqBytes));
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("UnexpectedError has ouccrred. (" + e.Message + ")" + Environment.NewLine + e.StackTrace);
            }
            finally
            {
                try
                {
                    client.Close();
                }
                catch
                {
                    // do nothing.
                }
            }
        }
        protected async Task Respond(Stream stream, string reqString)
        {

            // An empty request gets a 404 and is flushed here, because ReplyNotFound itself does
            // not flush.
            if (string.IsNullOrEmpty(reqString))
            {
                Logger.Warn("Empty request has come.");
                await ReplyNotFound(stream);
                await stream.FlushAsync();
                return;
            }

            try
            {
                var request = ParseRequest(reqString);
                using (var response = new HttpResponseMessage(HttpStatusCode.OK))
                {
                    response.RequestMessage = request;
                    // The handler fills in the status, headers and content of the response, which
                    // starts out as 200 OK.
                    await this.RequestHandler.Handle(request, response);
                    if (response.Content == null)
                    {
                        // Content is never left null, so the header loop and the body copy below
                        // always have something to work on; the body is then empty with
                        // Content-Length 0.
                        response.Content = new StringContent(string.Empty, Encoding.UTF8);
                        response.Content.Headers.ContentLength = 0;
                    }

                    var st = stream;

                    // A 200 response produces the status line "HTTP/1.1 200 OK".
                    var contentStr = string.Format("HTTP/1.1 {0} {1}\r\n", (int)response.StatusCode, response.ReasonPhrase);
                    foreach (var header in response.Headers)
                    {
                        // Only the first value of each header is written; any further values under
                        // the same name are left out.
                        contentStr += string.Format("{0}: {1}\r\n", header.Key, header.Value.FirstOrDefault());
                    }

                    foreach (var header in response.Content.Headers)
                    {
                        contentStr += string.Format("{0}: {1}\r\n", header.Key, header.Value.FirstOrDefault());
                    }

                    contentStr += "X-UA-Compatible: IE=edge,chrome=1\r\n";
                    // Every response closes the connection, so the body is the last thing written
                    // on the socket.
                    contentStr += "Connection: close\r\n\r\n"; // このメッセージのボディの後に何もつけない！

                    var content = Encoding.UTF8.GetBytes(contentStr);
                    await st.WriteAsync(content, 0, content.Length);
                    await response.Content.CopyToAsync(st);
                    await st.FlushAsync();
                }
            }
            catch (IOException e)
            {
                // An IOException is only logged and no error reply is sent.
                Logger.Warn("In HttpFileSystemWebServer, IOException has occurred. ", e);
            }
            catch (Exception e1)
            {
                Logger.Warn("In HttpFileSystemWebServer, Unexpected exception has occurred. ", e1);
                // Any other failure, including a malformed request line from ParseRequest, is
                // answered with a 500 reply carrying the exception message.
                await ReplyServerError(stream, e1);
                await stream.FlushAsync();
            }
        }
        protected virtual HttpRequestMessage ParseRequest(string request)
        {
            // Splits on CRLF and drops empty lines, so the blank line after the headers does not
            // appear in the array.
            var lines = request.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            // 1行目 -> ex:  GET /kb/index.html HTTP/1.1
            var line1 = lines[0];
            // For "GET /kb/index.html HTTP/1.1" the tokens are the method, the path and the
            // version; a line with fewer than three tokens throws an index exception.
            var tokens1 = line1.Split(' ');

            var hostLine = lines.FirstOrDefault(s => s.ToLower() == "host");
            if (hostLine == null) { hostLine = "localhost:" + Port; }

            // line1からHTTPリクエストメッセージを作る
            var url = string.Format("http://{0}{1}", hostLine.Trim(), tokens1[1]);
            // The method is always GET, whatever the first token says.
            var req = new HttpRequestMessage(HttpMethod.Get, url);

            Version version;
            // The version is set only if the third token parses as a Version; otherwise the
            // message keeps its default.
            if (Version.TryParse(tokens1[2].Trim(), out version))
            {
                req.Version = version;
            }
            return req;
        }
        
        protected async Task ReplyNotFound(Stream writeStream)
        {
            var content = BODY_NOTFOUND;
            // Content-Length is the byte count of the 9-byte "Not Found" body.
            var contentStr = "HTTP/1.1 404 NotFound\r\n" +
                             "Content-Length: " + content.Length + "\r\n" +
                             "Content-Type: text/plain\r\n" +
                             "Date: " + DateTime.Now + "\r\n" +
                             "Connection: close\r\n" +
                             "\r\n";
            var response = Encoding.UTF8.GetBytes(contentStr);
            await writeStream.WriteAsync(response, 0, response.Length);
            await writeStream.WriteAsync(content, 0, content.Length);
        }
        protected async Task ReplyServerError(Stream writeStream, Exception e = null)
        {
            // Without an exception or with a blank message, the body is "Internal Server Error";
            // otherwise the exception message itself is sent to the client.
            string message = e == null || String.IsNullOrWhiteSpace(e.Message) ? "Internal Server Error" : e.Message;
            var content = Encoding.UTF8.GetBytes(message);
            // Content-Length counts UTF-8 bytes, not characters, so a message containing "é" is
            // one byte longer than its length.
            var contentStr = "HTTP/1.1 500 Internal Server Error\r\n" +
                             "Content-Length: " + content.Length + "\r\n" +
                             "Content-Type: text/plain\r\n" +
                             "Date: " + DateTime.Now + "\r\n" +
                             "Connection: close\r\n" +
                             "\r\n";
            var response = Encoding.UTF8.GetBytes(contentStr);
            await writeStream.WriteAsync(response, 0, response.Length);
            await writeStream.WriteAsync(content, 0, content.Length);
        }
        public IContentFileSystem CreateFileSystem(FileSystemInfo archiveOrFolder, Content content = null)
        {
            var pathInfo = new ScrambledPathInfo(archiveOrFolder);
            // Registering gives the path info its key; the file system is built from that key and
            // the port, so resolving the content depends on this registration.
            ScrambleManager.Register(pathInfo);
            var key = pathInfo.Key;
            var fileSystem = new HttpContentFileSystemImpl(key, content) {Port = Port};
            // The file system is stored back on the path info so that the registered entry refers
            // to the object returned to the caller.
            pathInfo.FileSystem = fileSystem;
            fileSystem.Disposed += (obj, e) =>
            {
            };
            Logger.Info("PathScrampled: (key: " + pathInfo.Key + ", archivePath: " + archiveOrFolder.FullName);
            return fileSystem;
        }
    }
}
