using System;
using System.IO;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib.Cms
{
    /// <summary>
    /// This is one opened content archive that exposes files under RootUri. It raises Disposed when
    /// it is disposed, and IsDisposed reports that state.
    /// </summary>
    public interface IContentFileSystem : IDisposable
    {
        /// <summary>
        /// The content entity this file system was created from.
        /// </summary>
        Persistence.Entity.Content Content { get; }

        /// <summary>
        /// The URI prefix under which this archive's files are served; GetRelativeUri strips it
        /// from a path.
        /// </summary>
        string RootUri { get; }

        /// <summary>
        /// このアーカイブのルートインデックスファイルのURI
        /// </summary>
        string IndexUri { get; }

        /// <summary>
        /// パスからルートURIを外した文字列を作る
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        string GetRelativeUri(string path = null);

        /// <summary>
        /// Callers should check this before calling Open, because a disposed instance may no longer
        /// serve streams.
        /// </summary>
        bool IsDisposed { get; }

        event EventHandler Disposed;

        /// <summary>
        /// Streamを取り出して返す
        /// </summary>
        /// <param name="relPath"></param>
        /// <param name="successCallback"></param>
        Task Open(string relPath, Action<Stream> successCallback);

        /// <summary>
        /// このファイルシステムを扱うために必要ないくつかの値を
        /// 計算して格納したインスタンスを返す。
        /// 3.4.0.1でキャッシュ機構が導入されたので、
        /// 毎回取得するようにしている。
        /// </summary>
        /// <returns></returns>
        Task<ContentManifest> CreateManifest();

        /// <summary>
        /// コンテンツ一時リソース（暗号化した超コンテンツ部分）を登録する
        /// </summary>
        /// <param name="res"></param>
        /// <returns></returns>
        ITemporaryResource RegisterTemporaryResource(ITemporaryResource res);

        /// <summary>
        /// このファイルが最後にアクセスされた時刻（利用中のContentとして保持された時刻）を返す
        /// </summary>
        /// <returns></returns>
        DateTime LastAccessedAt { get; }

        /// <summary>
        /// LastAccessedAtを更新し、その値を返す
        /// </summary>
        /// <param name="now"></param>
        /// <returns></returns>
        DateTime UpdateLastAccessedAt(DateTime? now = null);

        /// <summary>
        /// This completes asynchronously; how it reports unavailability is defined by the
        /// implementation.
        /// </summary>
        Task CheckAvailable();
    }
}
