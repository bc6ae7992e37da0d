using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib.Cms
{
    /// <summary>
    /// ContentFileSystemをキャッシュし、Contentを持つContentFileSystemを
    /// 作成したり維持するマネージャクラス
    /// </summary>
    public interface IContentFileSystemManager : IDisposable
    {
        /// <summary>
        /// ファイルパスを指定してContentFileSystemを作る。
        /// 複合化された分のパスはarchiveに含める。
        /// </summary>
        /// <param name="archive"></param>
        /// <param name="linfo"></param>
        /// <param name="server"></param>
        /// <returns></returns>
        Task<IContentFileSystem> CreateFileSystem(FileSystemInfo archive, LoginUserDto linfo, Server server);

        /// <summary>
        /// Content情報からContentFileSystemを作る
        /// </summary>
        /// <param name="content"></param>
        /// <param name="linfo"></param>
        /// <param name="server"></param>
        /// <returns></returns>
        Task<IContentFileSystem> CreateFileSystem(Content content, LoginUserDto linfo, Server server);

        /// <summary>
        /// 現在の日時を使って新しいアーカイブとして保存する
        /// </summary>
        /// <param name="uuid">Contentが持つUUID</param>
        /// <param name="archive">保存対象のファイルシステム</param>
        /// <param name="meta">新規アーカイブに差し込むメタ情報</param>
        /// <returns></returns>
        Task<Content> Save(string uuid, FileInfo archive, ContentManifest meta, LoginUserDto linfo, Server server);

        /// <summary>
        /// コンテンツを削除する。
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        Task<bool> Delete(Content content, LoginUserDto login = null);

        /// <summary>
        /// このインスタンスが把握している全てのContentFileSystemの参照を取り除く。
        /// </summary>
        /// <returns>対象となったIContentFileSysteｍ</returns>
        ICollection<IContentFileSystem> ReleaseAll();

        /// <summary>
        /// キャッシュされているコンテンツを取得する。
        /// キャッシュされていててもコンテンツ自体が存在しない、
        /// もしくはstateがexpireならnullを返す
        /// </summary>
        /// <param name="uuid"></param>
        /// <param name="uid"></param>
        /// <returns></returns>
        IContentFileSystem GetContentOfAvailableFileSystemCahce(string uuid, int uid, Server server);

        /// <summary>
        /// 指定のContentに紐づくContentFileSystemを返す。
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        IContentFileSystem GetAvailableFileSystemCache(Content c);

        /// <summary>
        /// URLからCFSのインスタンスを取得する。
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        IContentFileSystem GetAvailableFileSystemCacheByUrl(Uri url);

        /// <summary>
        /// zipなどのアーカイブのパスからサーバIDを取得する
        /// </summary>
        /// <param name="archive"></param>
        /// <returns></returns>
        int? GetServerIdFromArchive(FileSystemInfo archive);
    }
}
