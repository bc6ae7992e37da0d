/*
 * Sends multipart/form-data POST requests carrying an XML request document to a configured server,
 * and turns each HTTP result into a BzResponse plus an optional response string or downloaded
 * file. InitializeParameter or SetServerURL must run first, because every request URL is built
 * from baseUrl; each request also gets the stored timeout and proxy. The synchronous post,
 * download, upload and header methods each build a request, send it, read the reply and return
 * whether the status counted as success. The asynchronous download chains callbacks through one
 * AsyncDownloadState per call: send body, get response, repeated reads into a file. A thread-pool
 * timeout races those callbacks, and AsyncCompleted closes streams and calls the completion
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;

using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;

namespace Com.Pelvitia.Bspf.Mpdlr.Common
{
    /// <summary>
    /// サーバ通信用クラス
    /// </summary>
    public class BzWebClient
    {
        /// <summary>
        /// Default chunk size in bytes for copying download and upload bodies, so each read moves
        /// at most 8192 bytes.
        /// </summary>
        private const int BUFFER_SIZE = 8192;

        /// <summary>
        /// Default progress step in percent; with 5, progress is reported only when the integer
        /// percentage is 5, 10, 15 and so on.
        /// </summary>
        private const int PROGRESS_INTERVAL = 5;

        /// <summary>
        /// Server root, made to end in "/" by ComplementServerUrl so that CreateUrl can append a
        /// path directly.
        /// </summary>
        private string baseUrl;

        /// <summary>
        /// Applied to each request's Timeout only when positive; it is also the wait time
        /// registered for every asynchronous download.
        /// </summary>
        private int httpTimeout;

        /// <summary>
        /// Applied by SetProxy only when non-null; otherwise requests keep their default proxy.
        /// </summary>
        private IWebProxy webProxy;

        private int downloadBufferSize = BzWebClient.BUFFER_SIZE;

        private int uploadBufferSize = BzWebClient.BUFFER_SIZE;

        /// <summary>
        /// Divisor in the progress test in AsyncReadCallback, so it must not be zero.
        /// </summary>
        private Int32 progressNotifyInterval = BzWebClient.PROGRESS_INTERVAL;

        // 非同期ダウンロード用状態オブジェクトクラス
        internal class AsyncDownloadState
        {
            /// <summary>
            /// Filled in by the callbacks and handed to the completion handler; volatile because
            /// callbacks and the timeout run on different thread-pool threads.
            /// </summary>
            public volatile BzResponse response = new BzResponse();

            /// <summary>
            /// Lets the static callbacks read the owning client's timeout, buffer size and progress
            /// interval.
            /// </summary>
            public BzWebClient bzWebClient;

            /// <summary>
            /// Kept so the callbacks can end its asynchronous operations and AsyncCompleted can
            /// abort it.
            /// </summary>
            public HttpWebRequest request;

            /// <summary>
            /// Encoded multipart body, written once the request stream becomes available in
            /// AsyncRequestCallback.
            /// </summary>
            public byte[] postData;

            /// <summary>
            /// Set only for octet-stream replies; Terminate closes it and clears it.
            /// </summary>
            public Stream responseStream;

            /// <summary>
            /// Target file, opened with FileMode.Create, so an asynchronous download always
            /// rewrites the file from the start.
            /// </summary>
            public FileStream fileStream;

            /// <summary>
            /// Reused for every read; each chunk is written to the file before the next BeginRead
            /// refills it.
            /// </summary>
            public byte[] buffer;

            public string downloadFilePath;

            /// <summary>
            /// Bytes written so far; this is the numerator of the progress percentage.
            /// </summary>
            public long currentSize;

            /// <summary>
            /// Last percentage reported, so the same percentage is never reported twice in a row.
            /// </summary>
            public int progress;

            public DownloadProgressHandler downloadProgressHandler;

            public DownloadCompletedHandler downloadCompletedHandler;

            /// <summary>
            /// Set once by AsyncCompleted; callbacks and the timeout check it so they stop after
            /// the download has ended.
            /// </summary>
            public volatile bool completed = false;

            // Set when the response or read callbacks finish, ending this download's timeout wait.
            public ManualResetEvent responseDone = new ManualResetEvent(false);

            // 後始末
            public void Terminate()
            {
                MethodBase method = MethodBase.GetCurrentMethod();

                // Each stream is closed in its own try block, so a failure closing the file still
                // lets the response stream be closed.
                try
                {
                    // ファイル書き込み用ストリーム
                    if (this.fileStream != null)
                    {
                        // Shares a lock with the write in AsyncReadCallback, so the file is not
                        // closed in the middle of a write.
                        lock (this.fileStream)
                        {
                            this.fileStream.Close();
                            // Clearing the field makes a second Terminate call skip this stream.
                            this.fileStream = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warning("fileStream.Closeエラー:" + ex.Message);
                }

                try
                {
                    // ダウンロード用ストリーム
                    if (this.responseStream != null)
                    {
                        // Shares a lock with EndRead and BeginRead in AsyncReadCallback, so the
                        // stream is not closed during those calls.
                        lock (this.responseStream)
                        {
                            this.responseStream.Close();
                            this.responseStream = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warning("responseStream.Closeエラー:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// サーバ情報を初期化します
        /// </summary>
        /// <param name="serverUrl">サーバURL</param>
        /// <param name="timeOut">タイムアウト値(秒)</param>
        /// <param name="proxy">プロキシサーバ情報</param>
        public void InitializeParameter(string serverUrl, int timeOut, IWebProxy proxy)
        {
            baseUrl = serverUrl;
            // Adds a trailing "/" when missing, e.g. a base ending in "app" becomes one ending in
            // "app/"; null or empty is left unchanged.
            ComplementServerUrl();
            httpTimeout = timeOut;
            webProxy = proxy;
        }

        /// <summary>
        /// ServerURLを変更する
        /// </summary>
        /// <param name="serverUrl">サーバURL</param>
        public void SetServerURL(string serverUrl)
        {
            baseUrl = serverUrl;
            ComplementServerUrl();
        }

        /// <summary>
        /// サーバからデータを取得します
        /// </summary>
        /// <param name="path">URLのパス</param>
        /// <param name="doc">リクエストXML</param>
        /// <param name="response">失敗時のエラー情報格納用</param>
        /// <param name="responseString">サーバからのレスポンス文字列</param>
        /// <returns>取得結果</returns>
        public virtual bool HttpPost(string path, XmlDocument doc, ref BzResponse response, out string responseString)
        {
            MethodBase method = MethodBase.GetCurrentMethod();
            // Assigned up front because it is an out parameter; it stays empty on every failure
            // path.
            responseString = string.Empty;
            TraceXml(doc);

            // Tick count in hex, so it differs between requests; the same string must appear both
            // in the body and in the Content-Type header.
            string boundary = DateTime.Now.Ticks.ToString("x");
            string postData = this.CreatePostData(doc.OuterXml, boundary, true);
            // ContentLength comes from the UTF-8 byte count, not the string length, because
            // multibyte characters such as Japanese text take several bytes.
            byte[] data = Encoding.UTF8.GetBytes(postData);
            HttpWebRequest req = this.CreateHttpWebRequest(path, boundary, data.Length);

            try
            {
                // Writing the body sends the request; a WebException here, such as a connection
                // failure, is stored in response and ends the call with false.
                using (Stream stream = req.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            catch (WebException ex)
            {
                response.SetException(ex);
                return false;
            }

            HttpWebResponse webResponse = null;
            try
            {
                // GetResponse also throws WebException for error statuses such as 404 or 500, so
                // those arrive through SetException rather than through the status check below.
                webResponse = req.GetResponse() as HttpWebResponse;
            }
            catch (WebException ex)
            {
                response.SetException(ex);
                return false;
            }

            Logger.Information("ContentType:{0} StatusCode:{1} ContentLength:{2}",
                webResponse.ContentType,
                webResponse.StatusCode,
                webResponse.ContentLength
                );

            // The status is recorded even when it is not 200, so the caller can inspect it.
            response.HttpStatusCode = webResponse.StatusCode;

            // 正常終了
            if (webResponse.StatusCode == HttpStatusCode.OK)
            {
                // Reads the whole body as UTF-8 text; GetResponseString disposes the stream.
                responseString = GetResponseString(webResponse);


                response.Result = true;
                return true;
            }

            // Other statuses that do not throw, such as 204, are treated as failure.
            response.Result = false;
            return false;
        }

        /// <summary>
        /// サーバからのダウンロードを行います
        /// </summary>
        /// <param name="path">URLのパス</param>
        /// <param name="doc">リクエストXML</param>
        /// <param name="downloadFilePath">ダウンロード先のファイルパス</param>
        /// <param name="range">Range（レジューム時に使用）</param>
        /// <param name="response">失敗時のエラー情報格納用</param>
        /// <param name="responseString">サーバからのレスポンス文字列</param>
        /// <returns>取得結果</returns>
        public virtual bool HttpDownload(string path, XmlDocument doc, string downloadFilePath, int range, ref BzResponse response, out string responseString)
        {
            MethodBase method = MethodBase.GetCurrentMethod();
            responseString = string.Empty;
            TraceXml(doc);

            string boundary = DateTime.Now.Ticks.ToString("x");
            string postData = this.CreatePostData(doc.OuterXml, boundary, true);
            byte[] data = Encoding.UTF8.GetBytes(postData);
            HttpWebRequest req = this.CreateHttpWebRequest(path, boundary, data.Length);
            // Rangeヘッダ付加
            if (range > 0)
            {
                req.AddRange(range);
            }

            // Unlike HttpPost, exceptions while sending the body are not caught here and reach the
            // caller.
            using (Stream stream = req.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }

            HttpWebResponse webResponse = null;
            try
            {
                webResponse = req.GetResponse() as HttpWebResponse;
            }
            catch (WebException ex)
            {
                response.SetException(ex);
                return false;
            }

            Logger.Information("ContentType:{0} StatusCode:{1} ContentLength:{2}",
                webResponse.ContentType,
                webResponse.StatusCode,
                webResponse.ContentLength
                );

            response.HttpStatusCode = webResponse.StatusCode;

            // 正常終了
            if (webResponse.StatusCode == HttpStatusCode.OK ||
                webResponse.StatusCode == HttpStatusCode.PartialContent)
            {
                // ファイルダウンロード
                if (webResponse.ContentType.ToLower().IndexOf("application/octet-stream") >= 0)
                {
                    long totalSize = 0;
                    using (Stream stream = webResponse.GetResponseStream())
                    using (FileStream fileStream = new FileStream(downloadFilePath,
                        webResponse.StatusCode == HttpStatusCode.PartialContent ? FileMode.OpenOrCreate : FileMode.Create))
                    {
                        if (webResponse.StatusCode == HttpStatusCode.PartialContent)
                        {
                            fileStream.Seek(0, SeekOrigin.End);
                        }

                        byte[] buff = new byte[this.downloadBufferSize];
                        int resSize = 0;
                        // Copies until Read returns 0; totalSize counts only the bytes from this
                        // reply, not bytes already on disk.
                        while (true)
                        {
                            resSize = stream.Read(buff, 0, buff.Length);
                            totalSize += resSize;

                            if (resSize == 0)
                            {
                                break;
                            }
                            fileStream.Write(buff, 0, resSize);
                        }
                    }

                    Logger.Trace("ダウンロードしたファイルの合計サイズ:{0}", totalSize);
                    response.Result = true;
                    // After a resume this is the size of the appended part, not the size of the
                    // whole file.
                    response.DownloadFileSize = totalSize;
                    response.Downloaded = true;
                    return true;
                }
                else
                {
                    // A non-file reply, such as XML text, is returned as text with Result true,
                    // and Downloaded is left unset.
                    responseString = GetResponseString(webResponse);

                    response.Result = true;
                    return true;
                }
            }

            response.Result = false;
            return false;
        }

        /// <summary>
        /// サーバからのダウンロード(非同期)を開始します
        /// </summary>
        /// <param name="path">URLのパス</param>
        /// <param name="doc">リクエストXML</param>
        /// <param name="downloadFilePath">ダウンロード先のファイルパス</param>
        /// <param name="completedHandler">処理完了時のハンドラ</param>
        /// <param name="progressHandler">処理中のハンドラ</param>
        public virtual bool HttpDownloadAsync(string path, XmlDocument doc, string downloadFilePath,
            DownloadCompletedHandler completedHandler,
            DownloadProgressHandler progressHandler)
        {
            MethodBase method = MethodBase.GetCurrentMethod();
            TraceXml(doc);

            string boundary = DateTime.Now.Ticks.ToString("x");
            string postData = this.CreatePostData(doc.OuterXml, boundary, true);
            byte[] data = Encoding.UTF8.GetBytes(postData);
            // Built the same way as in HttpPost but with no Range header, so asynchronous
            // downloads always fetch the whole file.
            HttpWebRequest req = this.CreateHttpWebRequest(path, boundary, data.Length);

            // One state object per call carries everything the static callbacks need.
            AsyncDownloadState state = new AsyncDownloadState();
            state.bzWebClient = this;
            state.request = req;
            state.postData = data;
            state.downloadFilePath = downloadFilePath;
            state.downloadCompletedHandler = completedHandler;
            state.downloadProgressHandler = progressHandler;

            // 非同期処理開始
            req.BeginGetRequestStream(AsyncRequestCallback, state);

            return true;
        }

        /// <summary>
        /// BeginGetRequestStreamコールバック
        /// </summary>
        private static void AsyncRequestCallback(IAsyncResult asyncResult)
        {
            MethodBase method = MethodBase.GetCurrentMethod();

            AsyncDownloadState state = asyncResult.AsyncState as AsyncDownloadState;
            HttpWebRequest req = state.request;

            try
            {
                // Ends the asynchronous stream request and sends the body.
                using (Stream stream = req.EndGetRequestStream(asyncResult))
                {
                    // リクエスト送信
                    stream.Write(state.postData, 0, state.postData.Length);
                }

                Logger.Trace("非同期でのリクエスト送信 完了");

                // レスポンス取得開始
                req.BeginGetResponse(AsyncResponseCallback, state);

                // レスポンス取得タイムアウトイベント登録
                ThreadPool.RegisterWaitForSingleObject(
                    state.responseDone,
                    new WaitOrTimerCallback(TimeoutCallback),
                    state,
                    state.bzWebClient.httpTimeout,
                    true);
            }
            catch (Exception e)
            {
                // Any failure while sending is recorded, the request is aborted, and the
                // completion handler is still called.
                Logger.Error(e);
                state.response.SetException(e);
                AsyncCompleted(state, true);
            }
        }

        /// <summary>
        /// レスポンスタイムアウトコールバック
        /// </summary>
        private static void TimeoutCallback(object state, bool timedOut)
        {
            MethodBase method = MethodBase.GetCurrentMethod();

            // False means responseDone was set before the limit, so there is nothing to do.
            if (timedOut)
            {
                AsyncDownloadState downloadState = state as AsyncDownloadState;
                if (downloadState.completed)    // レスポンス取得済み
                {
                    return;
                }

                Logger.Warning("タイムアウトのため、ダウンロードをキャンセル");

                // Marks a client-side timeout and aborts; callbacks that run later see completed
                // and return without touching the state.
                downloadState.response.ClientSideError = BzResponse.ClientError.TIMEOUT;
                downloadState.response.Result = false;
                AsyncCompleted(downloadState, true);
            }
        }

        /// <summary>
        /// BeginGetResponseコールバック
        /// </summary>
        private static void AsyncResponseCallback(IAsyncResult asyncResult)
        {
            MethodBase method = MethodBase.GetCurrentMethod();

            AsyncDownloadState state = asyncResult.AsyncState as AsyncDownloadState;

            // Skips all work once the timeout or a cancel has already completed the download.
            if (state.completed)    // Termination済み(タイムアウトでAbortしている場合など)
            {
                return;
            }

            try
            {
                HttpWebRequest req = state.request;
                // EndGetResponse throws for error statuses, so those go to the catch block.
                HttpWebResponse webResponse = req.EndGetResponse(asyncResult) as HttpWebResponse;

                Logger.Information("DownloadAsync ContentType:{0} StatusCode:{1} ContentLength:{2}",
                    webResponse.ContentType,
                    webResponse.StatusCode,
                    webResponse.ContentLength
                    );

                state.response.HttpStatusCode = webResponse.StatusCode;


                // 正常終了
                if (webResponse.StatusCode == HttpStatusCode.OK ||
                    webResponse.StatusCode == HttpStatusCode.PartialContent)
                {
                    // ファイルダウンロード
                    if (webResponse.ContentType.ToLower().IndexOf("application/octet-stream") >= 0)
                    {
                        Stream stream = webResponse.GetResponseStream();
                        state.responseStream = stream;
                        // Progress is measured against the declared length; if the server sends
                        // none this is -1, the percentage stays negative and no progress is
                        // reported.
                        state.response.DownloadFileSize = webResponse.ContentLength;    // ダウンロードファイルサイズはレスポンスのContentLengthをセットする

                        // FileMode.Create truncates any existing file of the same name.
                        FileStream fileStream = new FileStream(state.downloadFilePath, FileMode.Create, FileAccess.Write);
                        state.fileStream = fileStream;

                        state.buffer = new byte[state.bzWebClient.downloadBufferSize];

                        // データの読み込みをすぐ非同期で開始
                        stream.BeginRead(state.buffer, 0, state.buffer.Length, AsyncReadCallback, state);
                        // Returns without setting responseDone: the read callbacks continue the
                        // download and responseDone is set when they finish.
                        return;
                    }
                    else
                    {
                        // サーバからのレスポンスを処理する（今のところ、なにもしない）
                        GetResponseString(webResponse);

                        state.response.Result = true;
                        // Result is true but Downloaded stays unset, which tells the caller that
                        // no file was saved.
                        AsyncCompleted(state, false);
                    }
                }
                else
                {
                    // Statuses other than 200 and 206 that do not throw end the download without
                    // aborting.
                    state.response.Result = false;
                    AsyncCompleted(state, false);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
                state.response.SetException(e);
                // Abort stops the request before the streams are closed and the handler is called.
                AsyncCompleted(state, true);
            }

            // TimeoutCallbackによるAbortを防ぐ
            state.responseDone.Set();
        }

        /// <summary>
        /// BeginReadコールバック
        /// </summary>
        private static void AsyncReadCallback(IAsyncResult asyncResult)
        {
            MethodBase method = MethodBase.GetCurrentMethod();

            AsyncDownloadState state = asyncResult.AsyncState as AsyncDownloadState;

            if (state.completed)    // Termination済み(タイムアウトでAbortしている場合など)
            {
                return;
            }

            try
            {
                int len = 0;
                // Shares a lock with Terminate, so the stream cannot be closed while EndRead runs.
                lock (state.responseStream)
                {
                    len = state.responseStream.EndRead(asyncResult);
                }

                // A length of zero means the server has finished sending the body.
                if (len > 0)
                {
                    // バッファに読み込んだデータをファイルストリームに保存する
                    lock (state.fileStream)
                    {
                        // ファイルに書き込み
                        state.fileStream.Write(state.buffer, 0, len);
                    }
                    state.currentSize += len;

                    // ProgressHandler呼び出し
                    bool isCanceled = false;
                    // Progress is skipped when there is no handler or the declared size is 0,
                    // which would otherwise divide by zero.
                    if (state.downloadProgressHandler != null && state.response.DownloadFileSize != 0L)
                    {
                        // Uses long arithmetic, so currentSize * 100 cannot overflow. E.g. a size
                        // of 200000 gives 8% after 16384 bytes, 12% after 24576 and 20% after
                        // 40960; a chunk can jump past a multiple of the interval, and that step
                        // is then never reported.
                        int progress = (int)((state.currentSize * 100L)
                                    / state.response.DownloadFileSize);

                        // Reports only a new, positive percentage that falls on the interval, e.g.
                        // 5, 10 or 15 with the default setting.
                        if (progress > 0 &&
                            state.progress != progress &&
                            progress % state.bzWebClient.progressNotifyInterval == 0)
                        {
                            // 進捗を保存
                            state.progress = progress;

                            Logger.Trace("DownloadProgressHandler通知:{0}%", progress);
                            // The handler may set isCanceled to stop the download.
                            state.downloadProgressHandler(
                                state.response.DownloadFileSize,
                                state.currentSize,
                                ref isCanceled);
                        }
                    }

                    // DownloadProgressHandler処理中にキャンセルされた場合
                    if (isCanceled == true)
                    {
                        Logger.Information("非同期ダウンロードはキャンセルされました");

                        state.response.ClientSideError = BzResponse.ClientError.CANCELED;
                        state.response.Result = false;
                        AsyncCompleted(state, true);
                        return;
                    }

                    // 次のデータの読み込みを非同期で開始
                    lock (state.responseStream)
                    {
                        state.responseStream.BeginRead(state.buffer, 0, state.buffer.Length, AsyncReadCallback, state);
                        // Returns without setting responseDone, so the timeout still applies across the
                        // whole body transfer.
                        return;
                    }
                }
                else
                {
                    Logger.Information("非同期ダウンロードが完了");
                    state.response.Result = true;
                    state.response.Downloaded = true;
                    // Marks the file as fully downloaded; DownloadFileSize keeps the declared
                    // ContentLength, not currentSize.
                    AsyncCompleted(state, false);
                }
            }
            catch (Exception e)
            {
                // Read or write failures, including a stream closed by an abort, are recorded, and
                // the request is aborted.
                Logger.Error(e);
                state.response.SetException(e);
                AsyncCompleted(state, true);
            }

            // タイムアウトのAbortを防ぐ
            state.responseDone.Set();
        }

        /// <summary>
        /// 非同期処理完了判定・後始末
        /// </summary>
        private static void AsyncCompleted(AsyncDownloadState state, bool abort)
        {
            // The completed flag is set before the abort, the cleanup and the handler call, so the
            // timeout and the callbacks see it and skip duplicate work.
            if (state.completed)    // 一度だけの処理を保障するため
            {
                return;
            }

            Logger.Trace("AsyncCompleted");
            state.completed = true;

            // The request is aborted only on failure, timeout or cancel; a normal finish just
            // cleans up.
            if (abort)
            {
                try
                {
                    Logger.Trace("HttpWebRequest.Abort実行");
                    state.request.Abort();
                }
                catch (Exception ex)
                {
                    Logger.Warning("HttpWebRequest.Abortエラー:" + ex.Message);
                }
            }

            // 後始末
            state.Terminate();

            // CompletedHandler呼び出し
            if (state.downloadCompletedHandler != null)
            {
                Logger.Trace("DownloadCompletedHandler通知");
                state.downloadCompletedHandler(state.response);
            }
        }

        /// <summary>
        /// サーバにデータを送信します
        /// </summary>
        /// <param name="path">URLのパス</param>
        /// <param name="doc">リクエストXML</param>
        /// <param name="fileList">ファイルリスト</param>
        /// <param name="response">失敗時のエラー情報格納用</param>
        /// <param name="responseString">サーバからのレスポンス文字列</param>
        /// <returns>取得結果</returns>
        public virtual bool HttpUpload(string path, XmlDocument doc, List<string> fileList, ref BzResponse response, out string responseString)
        {
            MethodBase method = MethodBase.GetCurrentMethod();
            responseString = string.Empty;
            TraceXml(doc);

            string boundary = DateTime.Now.Ticks.ToString("x");
            // No closing marker yet, because file parts follow; it is written after the last file.
            string postData = this.CreatePostData(doc.OuterXml, boundary, false);
            byte[] data = Encoding.UTF8.GetBytes(postData);
            // ContentLength must be known before the request is created, so the size of every part
            // is added up first.
            long size = data.Length;

            List<byte[]> fileBytes = new List<byte[]>();
            // Each file part starts with this line, which includes its newline; the closing marker
            // at the end has no newline.
            byte[] boundaryBytes = Encoding.UTF8.GetBytes(string.Format("--{0}{1}", boundary, Environment.NewLine));
            byte[] endBoundaryBytes = Encoding.UTF8.GetBytes(string.Format("--{0}--", boundary));
            byte[] newLineBytes = Encoding.UTF8.GetBytes(Environment.NewLine);

            if (fileList != null)
            {
                for (int i = 0; i < fileList.Count; i++)
                {
                    Logger.Trace("アップロード対象ファイル:{0}", fileList[i]);
                    string fileName = Path.GetFileName(fileList[i]);
                    StringBuilder builder = new StringBuilder();
                    // Fields are named by index (formFiles[0], formFiles[1], …) and carry only the
                    // file name, not its directory.
                    builder.AppendLine(string.Format("Content-Disposition: form-data; name=\"formFiles[{0}]\"; filename=\"{1}\"", i, fileName));
                    builder.AppendLine("Content-Type: application/octet-stream");
                    builder.AppendLine("Content-Transfer-Encoding: binary");
                    builder.AppendLine();
                    byte[] header = Encoding.UTF8.GetBytes(builder.ToString());

                    // Per file: boundary line + header + file length on disk + trailing newline.
                    // E.g. a 1000-byte file with a 40-byte boundary line, a 120-byte header and a
                    // 2-byte newline adds 1162. A file that changes size before it is sent would
                    // no longer match ContentLength.
                    size += boundaryBytes.Length + header.Length + new FileInfo(fileList[i]).Length + newLineBytes.Length;

                    fileBytes.Add(header);
                }
            }
            // With a null fileList the body is just the XML part plus the closing marker.
            size += endBoundaryBytes.Length;

            HttpWebRequest req = this.CreateHttpWebRequest(path, boundary, size);

            using (Stream stream = req.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);

                for (int i = 0; fileList != null && i < fileList.Count; i++)
                {
                    // Each file is streamed in chunks of uploadBufferSize rather than loaded
                    // whole.
                    using (FileStream fileStream = new FileStream(fileList[i], FileMode.Open, FileAccess.Read))
                    {
                        stream.Write(boundaryBytes, 0, boundaryBytes.Length);
                        stream.Write(fileBytes[i], 0, fileBytes[i].Length);

                        // ファイル送信
                        byte[] buff = new byte[this.uploadBufferSize];
                        int resSize = 0;
                        while (true)
                        {
                            resSize = fileStream.Read(buff, 0, buff.Length);
                            if (resSize == 0)
                            {
                                break;
                            }
                            stream.Write(buff, 0, resSize);
                        }

                        // The newline ends the file data before the next boundary or the closing
                        // marker.
                        stream.Write(newLineBytes, 0, newLineBytes.Length);
                    }
                }
                stream.Write(endBoundaryBytes, 0, endBoundaryBytes.Length);
            }

            HttpWebResponse webResponse = null;
            try
            {
                webResponse = req.GetResponse() as HttpWebResponse;
            }
            catch (WebException ex)
            {
                response.SetException(ex);
                return false;
            }

            Logger.Information("ContentType:{0} StatusCode:{1} ContentLength:{2}",
                webResponse.ContentType,
                webResponse.StatusCode,
                webResponse.ContentLength
                );

            response.HttpStatusCode = webResponse.StatusCode;

            // 正常終了
            if (webResponse.StatusCode == HttpStatusCode.OK)
            {
                responseString = GetResponseString(webResponse);

                response.Result = true;
                return true;
            }

            response.Result = false;
            return false;
        }

        /// <summary>
        /// サーバからのHTTPヘッダ取得を行います
        /// </summary>
        /// <param name="path">URLのパス</param>
        /// <param name="headerName">ヘッダ名</param>
        /// <param name="response">失敗時のエラー情報格納用</param>
        /// <param name="headerValue">ヘッダ値</param>
        /// <returns>取得結果</returns>
        public virtual bool HttpGetHeaderValue(string path, string headerName, ref BzResponse response, out string headerValue)
        {
            MethodBase method = MethodBase.GetCurrentMethod();
            headerValue = string.Empty;

            // A GET request with no body, built from the same base URL, timeout and proxy as the
            // POST requests.
            HttpWebRequest req = this.CreateHttpWebRequestGet(path);

            HttpWebResponse webResponse = null;
            try
            {
                webResponse = req.GetResponse() as HttpWebResponse;
            }
            catch (WebException ex)
            {
                response.SetException(ex);
                return false;
            }

            Logger.Information("ContentType:{0} StatusCode:{1} ContentLength:{2}",
                webResponse.ContentType,
                webResponse.StatusCode,
                webResponse.ContentLength
                );

            response.HttpStatusCode = webResponse.StatusCode;

            // 正常終了
            if (webResponse.StatusCode == HttpStatusCode.OK)
            {
                // The header collection returns null when the header is absent, so headerValue can
                // be null even on success.
                headerValue = webResponse.Headers[headerName];
                // The response is closed without reading its body.
                webResponse.Close();
                response.Result = true;
                return true;
            }

            response.Result = false;
            return false;
        }

        /// <summary>
        /// 送信データの作成を行う(POST)
        /// </summary>
        private string CreatePostData(string xmlData, string boundary, bool endBoundary)
        {
            // Layout: "--boundary", the Content-Disposition line, a blank line, the XML, then
            // "--boundary--" with no trailing newline when endBoundary is true; AppendLine uses
            // Environment.NewLine.
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(string.Format("--{0}", boundary));
            builder.AppendLine("Content-Disposition: form-data; name=\"requestData\"");
            builder.AppendLine();
            builder.AppendLine(xmlData);
            if (endBoundary)
            {
                builder.Append(string.Format("--{0}--", boundary));
            }
            return builder.ToString();
        }

        /// <summary>
        /// HttpWebRequestの作成を行う(POST)
        /// </summary>
        private HttpWebRequest CreateHttpWebRequest(string path, string boundary, long size)
        {
            MethodBase method = MethodBase.GetCurrentMethod();
            string url = this.CreateUrl(path);
            HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
            req.Method = "POST";
            req.Accept = "application/xml";
            req.ContentType = "multipart/form-data; boundary=" + boundary;
            // Must equal the number of bytes later written to the request stream.
            req.ContentLength = size;
            // GZip圧縮に対応
            req.AutomaticDecompression = DecompressionMethods.GZip;
            // Rebuilt for every request, so each call queries the machine model again through
            // HardwareUtil.
            req.UserAgent = ServerIFUtil.CreateUserAgentString();
            // A value of zero or less leaves the request's default timeout in place.
            if (httpTimeout > 0)
            {
                req.Timeout = httpTimeout;
            }
            this.SetProxy(ref req);
            return req;
        }

        /// <summary>
        /// HttpWebRequestの作成を行う(GET)
        /// </summary>
        private HttpWebRequest CreateHttpWebRequestGet(string path)
        {
            MethodBase method = MethodBase.GetCurrentMethod();
            string url = this.CreateUrl(path);
            HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
            req.Method = "GET";
            req.UserAgent = ServerIFUtil.CreateUserAgentString();
            if (httpTimeout > 0)
            {
                req.Timeout = httpTimeout;
            }
            this.SetProxy(ref req);
            return req;
        }

        /// <summary>
        /// URLの作成を行う
        /// </summary>
        private string CreateUrl(string path)
        {
            // The path is placed between the base URL and "/index.act"; e.g. a base ending in
            // "app/" with path "user/login" gives ".../app/user/login/index.act".
            return string.Format("{0}{1}/index.act", baseUrl, path);
        }

        /// <summary>
        /// リクエストにプロキシを設定する
        /// </summary>
        private void SetProxy(ref HttpWebRequest req)
        {
            if (webProxy != null)
            {
                req.Proxy = webProxy;
            }
        }

        /// <summary>
        /// サーバのレスポンスを文字列で返す
        /// </summary>
        /// <param name="webResponse"></param>
        private static string GetResponseString(HttpWebResponse webResponse)
        {
            MethodBase method = MethodBase.GetCurrentMethod();

            string responseString = null;
            // Disposing the stream closes the response; the body is decoded as UTF-8 whatever
            // charset the server declares.
            using (Stream stream = webResponse.GetResponseStream())
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                responseString = reader.ReadToEnd();

                // The whole response body is logged.
                Logger.Information("サーバのレスポンス:{0}", responseString);
            }

            return responseString;
        }

        private void ComplementServerUrl()
        {
            // Null or empty is left alone, and CreateUrl then puts the path at the start of the
            // URL.
            if (!string.IsNullOrEmpty(baseUrl) && !baseUrl.EndsWith("/"))
            {
                baseUrl = baseUrl + "/";
            }
        }

        /// <summary>
        /// リクエストXMLのログ出力
        /// </summary>
        private void TraceXml(XmlDocument doc)
        {
            // ログ出力
            Logger.Information("リクエストXML:{0}", doc.OuterXml);
        }

    }
}
