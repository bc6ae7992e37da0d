using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

namespace Com.Pelvitia.Bspf.Lib.Cms.Impl
{
    /// <summary>
    /// HTTP_Server(Java;ExpressJS等) でコンテンツを一元管理する場合の IContentFileSystem 実装.
    /// </summary>
    public class HttpContentFileSystemImpl : AbsContentFileSystemImpl
    {
        /// <summary>サーバ側ハンドラのコンテキストパス</summary>
        public string PathRoot { get; set; }

        /// <summary>ホスト</summary>
        public string Host { get; set; }

        /// <summary>ポート番号</summary>
        public int Port { get; set; }

        /// <summary>
        /// インスタンスを生成します
        /// </summary>
        /// <param name="rootPath">ファイルシステムのスキームを "/`rootpath`/..."で開く</param>
        /// <param name="c">アーカイブ元となるコンテントデータ</param>
        public HttpContentFileSystemImpl(string rootPath, Content c = null)
            : base(c)
        {
            // These defaults can be changed after construction; RootUri reads them on every call.
            this.Host = "127.0.0.1";
            this.Port = 30080;
            this.PathRoot = rootPath;
        }

        /// <summary>
        /// ルートURI
        /// </summary>
        public override string RootUri { get {
                return "http://" + this.Host + ":" + this.Port + "/" + this.PathRoot;
            }
        }
        
        
        /// <summary>
        /// コンテンツ内のファイルを開く.
        /// </summary>
        /// <param name="relPath">ファイルの絶対パス文字列</param>
        /// <param name="successCallback">ファイルオープン成功時のコールバック.</param>
        /// <returns>非同期タスク</returns>
        public override async Task Open(string relPath, Action<Stream> successCallback)
        {
            // This setting is process-wide and affects every ServicePointManager connection in the
            // app domain, not just this client.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
            using (HttpClient client = new HttpClient())
            {
                // A non-success status raises an exception, so the callback receives only the body
                // of a successful response.
                using (HttpResponseMessage resp = await client.GetAsync(this.GetRelativeUri(relPath)))
                {
                    resp.EnsureSuccessStatusCode();
                    using (var ins = await resp.Content.ReadAsStreamAsync())
                    {
                        // The stream is disposed as soon as the callback returns, so all reading
                        // must finish before then.
                        successCallback(ins);
                    }
                }
            }
        }
    }
}
