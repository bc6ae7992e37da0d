/*
 * Serves as the shared base for content file systems: it keeps the source content, a last-access
 * time and a table of temporary resources keyed by resource key. Subclasses supply RootUri and
 * Open, and GetRelativeUri, IndexUri and CreateManifest build on them to form URIs and to read the
 * manifest through Open. Dispose disposes and clears every registered temporary resource, then
 * raises Disposed. CheckAvailable treats the content as usable only when the manifest reads and
 * parses.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

namespace Com.Pelvitia.Bspf.Lib.Cms.Impl
{
    /// <summary>
    /// コンテンツ展開済みファイルシステムのBSPF FW実装が担うべき、刃全般共通の永続化実装を提供するクラスです.
    /// </summary>
    public abstract class AbsContentFileSystemImpl : IContentFileSystem
    {
        /// <summary>
        /// 一時リソースの被参照情報テーブル
        /// </summary>
        protected readonly Dictionary<string, ITemporaryResource> TemporaryResourceMap;

        /// <inheritdoc/>
        public Content Content { get; protected set; }

        /// <summary>
        /// コンテンツ解放時にディスパッチするイベント
        /// </summary>
        public event EventHandler Disposed;

        /// <summary>
        /// インスタンスを生成します
        /// </summary>
        /// <param name="c">アーカイブ元となるコンテントデータ</param>
        public AbsContentFileSystemImpl(Content c)
        {
            this.Content = c;
            // The access time starts at construction, so UpdateLastAccessedAt has a previous value
            // to return even on first use.
            this.LastAccessedAt = DateTime.Now;
            this.TemporaryResourceMap = new Dictionary<string, ITemporaryResource>();
        }

        /// <summary>
        /// コンテンツ内のファイルを開きます.
        /// BSPF FWが提供するファイル管理処理下であるため, 直接ファイル操作を行わないでください.
        /// </summary>
        /// <param name="relPath">ファイルの絶対パス文字列</param>
        /// <param name="successCallback">ファイルオープン成功時のコールバック.</param>
        /// <returns>非同期タスク</returns>
        public abstract Task Open(string relPath, Action<Stream> successCallback);

        /// <summary>
        /// IndexUri
        /// </summary>
        public string IndexUri { get {
                // With no content a null path is passed, and GetRelativeUri then falls back to
                // /index.html.
                var ip = this.Content == null ? null : this.Content.IndexPath;
                return GetRelativeUri(ip);
            } }

        /// <summary>
        /// 相対パス文字列から URI文字列を生成する
        /// </summary>
        /// <param name="path">展開済みファイルからの相対パス</param>
        /// <returns>URI</returns>
        public string GetRelativeUri(string path = null)
        {
            // A null or empty path means the index: the content's IndexPath, or /index.html when
            // there is no content; if IndexPath is itself null the path stays null and the result
            // is RootUri alone.
            if (string.IsNullOrEmpty(path))
            {
                path = (this.Content == null ? "/index.html" : this.Content.IndexPath);
            }
            if (path != null && !path.StartsWith("/"))
            {
                path = "/" + path;
            }

            return this.RootUri + path;
        }

        /// <summary>
        /// ルートURI
        /// </summary>
        public abstract string RootUri
        {
            get;
        }
        
        /// <inheritdoc/>
        public virtual bool IsDisposed { get; protected set; }

        /// <summary>
        /// サーバ側で展開したコンテンツファイルシステムの解放をバインドする
        /// </summary>
        public virtual void Dispose()
        {
            // The flag is set before the resources are released, so it already reads true while
            // cleanup and Disposed handlers run.
            this.IsDisposed = true;

            lock (this.TemporaryResourceMap)
            {
                foreach (var r in this.TemporaryResourceMap.Values)
                {
                    r.Dispose();
                }
                // Clearing after disposal drops the references, so a second Dispose call does not
                // dispose the same resources again.
                this.TemporaryResourceMap.Clear();
            }

            if (this.Disposed != null) this.Disposed(this, new EventArgs());
        }

        /// <inheritdoc/>
        public async Task<ContentManifest> CreateManifest()
        {
            ContentManifest ret = null;
            Exception err = null;
            // The callback runs inside Open and only records its outcome in ret and err; the throw
            // comes after the await, so the error reaches this method's caller.
            await this.Open("demeter_manifest.json", (ins) =>
            {
                if (ins != null)
                {
                    using (var sr = new StreamReader(ins, Encoding.UTF8))
                    {
                        var txt = sr.ReadToEnd();
                        JObject m = null;
                        try
                        {
                            m = JObject.Parse(txt);
                            ret = ContentManifest.GenerateFrom(m);
                        }
                        catch
                        {
                            // Any failure in parsing or in GenerateFrom lands here, and the
                            // message carries the raw text that was read.
                            err = new IOException("In creating manifest data, the read string data <" + txt + "> is invalid JSON Format.");
                        }
                    }
                }
            });

            // A null stream leaves both ret and err unset, which ends in a bare IOException.
            if (ret == null)
            {
                if (err != null) throw err;
                else throw new IOException();
            }

            return ret;
        }

        /// <inheritdoc/>
        public ITemporaryResource RegisterTemporaryResource(ITemporaryResource res)
        {
            ITemporaryResource ss = null;
            // The previous resource under the same key, or null, goes back to the caller and is
            // not disposed here, even though the next line removes it from the table.
            this.TemporaryResourceMap.TryGetValue(res.ResourceKey, out ss);
            this.TemporaryResourceMap[res.ResourceKey] = res;
            return ss;
        }

        /// <summary>
        /// 最終アクセス時刻
        /// </summary>
        public DateTime LastAccessedAt { get; protected set; }

        /// <summary>
        /// 最終参照時刻の更新を行います.
        /// </summary>
        /// <param name="now">基準時刻(null 指定により, 現時刻を指定可能)</param>
        /// <returns>最終参照日時（元値）</returns>
        public DateTime UpdateLastAccessedAt(DateTime? now = null)
        {
            var prev = this.LastAccessedAt;
            // A null argument means the current time; the old value, not the new one, is returned.
            this.LastAccessedAt = now == null ? DateTime.Now : now.Value;
            return prev;
        }

        /// <summary>
        /// コンテンツ可用状態かを検査する
        /// </summary>
        /// <returns>非同期タスク</returns>
        public virtual async Task CheckAvailable()
        {
            // The manifest itself is discarded; only whether CreateManifest throws matters.
            await this.CreateManifest();
        }
        
    }
}
