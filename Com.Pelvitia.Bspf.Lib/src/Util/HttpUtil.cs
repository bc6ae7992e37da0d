/*
 * Builds HttpClients and ETag header values, checks for 401 errors, and turns a stream into
 * HttpContent. When a range is requested and the data is long enough, it marks the response as a
 * forced partial response starting at byte 0.
 */
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Com.Pelvitia.Bspf.Lib.Util
{
    /// <summary>
    /// HTTP通信のユーティリティ
    /// </summary>
    public static class HttpUtil
    {
        /// <summary>
        /// HttpClientを作る。handlerがnullなら既定のハンドラを使う。
        /// </summary>
        public static HttpClient CreateClient(HttpClientHandler handler)
        {
            // The client takes over the handler and disposes it along with itself.
            return new HttpClient(handler ?? new HttpClientHandler());
        }

        /// <summary>
        /// ETagの値（引用符の有無を問わない）からヘッダ値を作る。
        /// </summary>
        public static EntityTagHeaderValue CreateEtagValueFromRawString(string raw, bool isWeak)
        {
            // EntityTagHeaderValue needs a quoted tag, so raw abc becomes "abc", while an already
            // quoted value is used as is.
            var tag = raw.StartsWith("\"") ? raw : "\"" + raw + "\"";
            return new EntityTagHeaderValue(tag, isWeak);
        }

        /// <summary>
        /// 認証エラー（401）かどうか
        /// </summary>
        public static bool IsAuthError(BspfWebException e)
        {
            // Null gives false.
            return e != null && e.IsUnauthorized;
        }

        /// <summary>
        /// ストリームの内容をレスポンスにする。しきい値以下の長さはメモリに読み込む（呼び出し元はすぐにストリームを閉じてよい）。
        /// 範囲要求があり長さが sizeForcePart を超える場合は、先頭 sizeForcePart バイトの部分応答とし isPartial を true にする。
        /// </summary>
        public static HttpContent CreateStreamContentAndSetupRangeResponseTo(HttpRequestMessage req, Stream stream, long length, long sizeForcePart,
            out bool isPartial, long thresholdLengthUseStream)
        {
            // Partial needs a request, a Range header and a length above sizeForcePart. The
            // requested range itself is not read.
            isPartial = req != null && req.Headers.Range != null && length > sizeForcePart;
            HttpContent content;
            if (length <= thresholdLengthUseStream)
            {
                // The whole stream is copied into memory here, so the caller no longer needs it
                // once this returns.
                var buffer = new MemoryStream();
                stream.CopyTo(buffer);
                content = new ByteArrayContent(buffer.ToArray());
            }
            else
            {
                // StreamContent reads lazily, so the stream must stay open until the response has
                // been sent.
                content = new StreamContent(stream);
            }
            if (isPartial)
            {
                // Example: length 10000 with sizeForcePart 4096 gives the header bytes
                // 0-4095/10000.
                content.Headers.ContentRange = new ContentRangeHeaderValue(0, sizeForcePart - 1, length);
            }
            return content;
        }
    }
}
