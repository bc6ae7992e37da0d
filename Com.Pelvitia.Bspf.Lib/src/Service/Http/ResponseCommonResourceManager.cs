/*
 * Serves static resources for requests whose local path contains the __static/ prefix, reading
 * them from a per-server common resource directory taken from Settings. LoadContent is the entry
 * point: it needs file system content on the path info, resolves the file through
 * GetRequestedFile, reads its bytes and labels them with a type from GetContentType. Settings must
 * be assigned before use, otherwise no file is resolved and the result is null.
 */
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.IO;

namespace Com.Pelvitia.Bspf.Lib.Service.Http
{
    /// <summary>
    /// 共通リソースリクエストのレスポンスの返却を行います
    /// </summary>
    public class ResponseCommonResourceManager
    {
        /// <summary>
        /// 共通リソースリクエスト用のプレフィックス
        /// </summary>
        public const string PREFIX = "__static/";

        /// <summary>
        /// 設定
        /// </summary>
        public IBspfSettings Settings { get; set; }

        /// <summary>
        /// コンテンツの作成
        /// </summary>
        /// <param name="req">リクエスト</param>
        /// <param name="info">パス情報</param>
        /// <param name="reqLocalPath">実際のパス</param>
        /// <returns>共通リソース</returns>
        public async Task<HttpContent> LoadContent(HttpRequestMessage req, ScrambledPathInfo info, string reqLocalPath)
        {
            HttpContent content = null;

            // Without file system content there is no server id to locate the resource directory,
            // so the result stays null.
            Content feContent = info.FileSystem == null ? null : info.FileSystem.Content;
            if (feContent != null) 
            {
                // Paths without the prefix are not common resources, and null lets the caller
                // handle them another way.
                if (!reqLocalPath.Contains(PREFIX)) 
                {
                    return null;
                }

                FileInfo file = GetRequestedFile(req, info, reqLocalPath, feContent);
                if (file != null && file.Exists)
                {
                    // The buffer is sized from the file length, and the whole array is wrapped as
                    // the response body.
                    byte[] rdArray = new byte[file.Length];


                    using (var stream = file.OpenRead())
                    {
                        await stream.ReadAsync(rdArray, 0, rdArray.Length);
                        
                        content = new ByteArrayContent(rdArray);
                        content.Headers.ContentLength = rdArray.Length;
                        content.Headers.ContentType = GetContentType(file.Name);

                    }
                }
            }
            return content;
        }

        /// <summary>
        /// 共通リソースが存在するかどうかを確認する
        /// </summary>
        /// <param name="req">リクエスト</param>
        /// <param name="info">パス情報</param>
        /// <param name="reqLocalPath">実際のパス</param>
        /// <param name="content">コンテンツ</param>
        /// <returns>要求されたファイル。設定がなければnull</returns>
        protected virtual FileInfo GetRequestedFile(HttpRequestMessage req, ScrambledPathInfo info, string reqLocalPath, Content content)
        {
            // 設定にアクセスできない場合
            if (this.Settings == null)
            {
                return null;
            }

            // 検索パスからファイル名を作成する。ローカルパスに共通リソース接頭辞が拡張子より前に複数存在することはないため先頭から検索してよい
            int idx = reqLocalPath.LastIndexOf(PREFIX) + PREFIX.Length;
            // Everything after the last prefix becomes the relative file name, e.g.
            // "x/__static/y/__static/img/a.png" gives "img/a.png".
            string fileName = reqLocalPath.Substring(idx);

            // 同期処理のため存在確認を行わず、存在の有無はを呼び出し元で留保してよい
            var baseDir = Settings.GetPathOfServerCommonResourceDirectory(content.ServerId.Value);
            string basePath = Path.GetFullPath(baseDir.FullName);
            // Both paths are normalized so ".." segments are resolved before the containment check
            // below.
            string fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            // A trailing separator is ensured so a sibling directory such as "/res2" does not pass
            // as inside "/res".
            string basePrefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)
                ? basePath
                : basePath + Path.DirectorySeparatorChar;

            // 共通リソースディレクトリ外のファイルは対象外とする
            if (!fullPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
            {
                // For example, base "/res" with name "../x.css" resolves to "/x.css", which lacks
                // the "/res/" prefix and yields null.
                return null;
            }

            FileInfo file = new FileInfo(fullPath);

            return file;
        }

        /// <summary>
        /// ファイル名からコンテントタイプを判定する
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        /// <returns>メディアコンテントタイプ</returns>
        public virtual MediaTypeHeaderValue GetContentType(string fileName)
        {
            // ファイル名がnullの場合
            if (string.IsNullOrWhiteSpace(fileName))
            {
                // Null leaves the type unset, so LoadContent then sends no Content-Type header.
                return null;
            }

            // 拡張子より コードからの完全なContentType
            string ct;
            // The lookup key is the extension with its dot, e.g. ".css", as Path.GetExtension
            // returns it.
            if (!AbsBspfWebRequestHandler.ContentTypes.TryGetValue(Path.GetExtension(fileName), out ct))
            {
                ct = string.Empty;
            }
            
            // コンテントタイプは保持するが、HTTPヘッダーのバリデーションはここでかける
            MediaTypeHeaderValue v ;
            if (! MediaTypeHeaderValue.TryParse(ct, out v))
            {
                // Unknown extensions and looked-up values that are not valid media types both end
                // up as application/octet-stream.
                v = new MediaTypeHeaderValue("application/octet-stream");
            }

            return v;
        }
    }
}
