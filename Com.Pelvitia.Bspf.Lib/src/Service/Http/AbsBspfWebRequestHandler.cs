/*
 * Provides shared helpers for concrete HTTP request handlers, which implement Handle and can call
 * these methods. The helpers take the first segment of a request path, choose a MIME type from a
 * file extension, and fill a response with a short plain-text body. The extension-to-MIME table is
 * static: the static constructor fills it once, and all instances and subclasses share it. Each
 * instance creates its own content cache manager and common resource manager, and callers can
 * replace either through the public setters. The response helpers write into the
 * HttpResponseMessage the caller passes in rather than creating one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib.Service.Http {

    /// <summary>
    /// Webリクエストハンドラの抽象クラスです。
    /// </summary>
    public abstract class AbsBspfWebRequestHandler : IBspfWebRequestHandler {

        /// <summary>
        /// コンテントタイプのディクショナりです。
        /// key：拡張子
        /// value：コンテントタイプ
        /// </summary>
        public static readonly IDictionary<string, string> ContentTypes = new Dictionary<string, string>();

        /// <summary>
        /// レスポンスデータキャッシュマネージャ
        /// </summary>
        public ResponseContentCacheManager ResponseContentCacheManager { get; set; }

        /// <summary>
        /// レスポンスデータ共通リソースキャッシュマネージャ
        /// </summary>
        public ResponseCommonResourceManager CommonResourceManager { get; set; }

        /// <summary>
        /// Keys keep the leading dot because Path.GetExtension returns it that way. The table uses
        /// the default case-sensitive comparer, so only these exact lowercase keys match.
        /// </summary>
        static AbsBspfWebRequestHandler() {
            ContentTypes[".html"] = "text/html";
            ContentTypes[".htm"] = "text/html";
            ContentTypes[".css"] = "text/css";
            ContentTypes[".js"] = "application/javascript";
            ContentTypes[".json"] = "application/json";
            ContentTypes[".bmp"] = "image/bmp";
            ContentTypes[".gif"] = "image/gif";
            ContentTypes[".png"] = "image/png";
            ContentTypes[".jpeg"] = "image/jpeg";
            ContentTypes[".mpeg"] = "video/mpeg";
            ContentTypes[".mp2"] = "video/mpeg";
            ContentTypes[".mp3"] = "audio/mpeg3";
            ContentTypes[".mp4"] = "video/mp4";
            ContentTypes[".mov"] = "video/quicktime";
            ContentTypes[".txt"] = "text/plain";
            ContentTypes[".wav"] = "audio/x-wav";
        }

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        public AbsBspfWebRequestHandler() {
            // The managers are created per instance here, so nothing is shared between handlers
            // unless a caller assigns the same manager through the setters.
            ResponseContentCacheManager = new ResponseContentCacheManager();
            CommonResourceManager = new ResponseCommonResourceManager();
        }

        /// <summary>
        /// リクエストハンドラです。
        /// </summary>
        /// <param name="req">HTTPリクエスト</param>
        /// <param name="res">HTTPレスポンス</param>
        /// <param name="context">Webコンテキスト</param>
        /// <returns></returns>
        public abstract Task Handle(HttpRequestMessage req, HttpResponseMessage res, IBspfWebContext context);

        /// <summary>
        /// ローカルパスからドキュメントルートを取得します。
        /// </summary>
        /// <param name="localPath">ローカルパス</param>
        /// <returns>ドキュメントルート</returns>
        /// <remarks>
        /// 最初の「/」があれば、無視します。
        /// 「/」が含まれていない場合はそのローカルパスを返します。
        /// </remarks>
        public virtual string GetDocumentRoot(string localPath) {

            // 空の場合
            if (string.IsNullOrWhiteSpace(localPath)) {
                // Whitespace-only input also ends here, so callers get an empty string and never
                // null.
                return string.Empty;
            }

            // 「/」がある場合は無視する
            int startIndex = localPath.StartsWith("/") ? 1 : 0;

            // 「/」がある場合
            int indexOfSeparator = localPath.IndexOf('/', startIndex);
            // With no further slash, the whole path after the optional leading slash is the root.
            // For example, "/app" gives startIndex 1 and returns "app".
            if (indexOfSeparator < 0) {
                return localPath.Substring(startIndex);
            }

            // 「/」の前の文字列数となる
            int length = indexOfSeparator - startIndex;
            // For "/app/index.html", startIndex is 1 and the separator is at 4, so the length is 3
            // and the result is "app". For "//x", the separator is at 1, so the length is 0 and
            // the result is empty.
            return localPath.Substring(startIndex, length);
        }

        /// <summary>
        /// コンテントタイプを取得します。
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <returns>コンテントタイプ</returns>
        public virtual string GetContentType(string fileName) {

            // 空の場合は null
            if (string.IsNullOrWhiteSpace(fileName)) {
                // Null here, and at the lookup below, means "no known type", so callers must
                // handle null rather than an empty string.
                return null;
            }

            // 拡張子からコンテントタイプを取得
            string extension = Path.GetExtension(fileName);

            // コンテントタイプを取得
            string contentType;
            // When TryGetValue fails, contentType is left null. This covers names without an
            // extension ("readme" yields ""), unlisted extensions, and case mismatches such as
            // ".PNG".
            ContentTypes.TryGetValue(extension, out contentType);

            // コンテントタイプを返す
            return contentType;
        }

        /// <summary>
        /// statusレスポンスを返却します。
        /// </summary>
        /// <param name="req">HTTPリクエスト</param>
        /// <param name="res">HTTPレスポンス</param>
        /// <param name="context">Webコンテキスト</param>
        public virtual void ResponseStatus(HttpRequestMessage req, HttpResponseMessage res, IBspfWebContext context, string reasonPhrase = null) {

            // Only the body is set here; the status code and reason phrase already on res are left
            // as they are.
            string responseBody = "version 1.0";
            StringContent body = new StringContent(responseBody, Encoding.UTF8, "text/plain");
            // The length is the UTF-8 byte count, which is 11 for this body.
            body.Headers.ContentLength = Encoding.UTF8.GetBytes(responseBody).Length;

            res.Content = body;
        }

        /// <summary>
        /// 404エラー画面を返却します。
        /// </summary>
        /// <param name="req">HTTPリクエスト</param>
        /// <param name="res">HTTPレスポンス</param>
        /// <param name="context">Webコンテキスト</param>
        /// <param name="reasonPhrase">理由句</param>
        public virtual void ResponseNotFound(HttpRequestMessage req, HttpResponseMessage res, IBspfWebContext context, string reasonPhrase = null) {

            // レスポンスヘッダ設定
            res.StatusCode = HttpStatusCode.NotFound;
            // An empty or whitespace reason falls back to the enum name, giving "NotFound".
            res.ReasonPhrase = string.IsNullOrWhiteSpace(reasonPhrase) ? res.StatusCode.ToString() : reasonPhrase;

            // レスポンスボディ作成（リスポンスボディは本来HTML）
            string responseBody = "Not Found";
            StringContent body = new StringContent(responseBody, Encoding.UTF8, "text/plain");
            // The value 9 is the byte length of "Not Found", so it must be changed together with
            // the body text.
            body.Headers.ContentLength = 9;

            res.Content = body;
        }

        /// <summary>
        /// 500エラー画面を返却します。
        /// </summary>
        /// <param name="req">HTTPリクエスト</param>
        /// <param name="res">HTTPレスポンス</param>
        /// <param name="context">Webコンテキスト</param>
        /// <param name="reasonPhrase">理由句</param>
        public virtual void ResponseInternalServerError(HttpRequestMessage req, HttpResponseMessage res, IBspfWebContext context, string reasonPhrase = null) {
            const string responseBody = "InternalServerError";

            // レスポンスヘッダ設定
            res.StatusCode = HttpStatusCode.InternalServerError;
            // An empty or whitespace reason falls back to "InternalServerError".
            res.ReasonPhrase = string.IsNullOrWhiteSpace(reasonPhrase) ? res.StatusCode.ToString() : reasonPhrase;

            // レスポンスボディ作成（リスポンスボディは本来HTML）
            StringContent body = new StringContent(responseBody, Encoding.UTF8, "text/plain");
            // This is a character count (19). It equals the UTF-8 byte count only because the text
            // is ASCII.
            body.Headers.ContentLength = responseBody.Length;

            // Assigning Content replaces any content already on res.
            res.Content = body;
        }
    }
}
