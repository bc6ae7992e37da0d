/*
 * Stores content archives for a user and server, and opens file-system views over stored content.
 * Save first asks CreateSavedFile for a destination. That destination is a FileInfo when the
 * archive is an Epkg package, and a DirectoryInfo when the archive must be extracted.
 * SaveToStorage then moves the archive to the FileInfo path or extracts it into the directory.
 * After that, Save updates the content record and its tags through the context's
 * ContentCacheManager. GetSavedFile applies the same folder rules to find stored content again,
 * and Delete removes both the stored files and the persisted records. File systems opened for a
 * Content are registered in the inherited CacheManager and unregister themselves when disposed.
 */
using System.Collections.Concurrent;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Com.Pelvitia.Bspf.Lib.Persistence;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Util;
using log4net;
using Com.Pelvitia.Bspf.Lib.Resource;
using Com.Pelvitia.Bspf.Lib.Dto;

namespace Com.Pelvitia.Bspf.Lib.Cms.Impl
{
    /// <summary>
    /// コンテンツファイルを操作するマネージャの通信機能拡張。
    /// </summary>
    public class HttpContentFileSystemManagerImpl : AbsContentFileSystemManagerImpl
    {
        /// <summary>
        /// Provides the WebServer that builds every IContentFileSystem returned by this class.
        /// </summary>
        public readonly IBspfService Service;

        /// <summary>
        /// コンテキスト
        /// </summary>
        public IBspfContext Context
        {
            get;
            protected set;
        }

        private static readonly ILog Logger = LogManager.GetLogger(typeof(HttpContentFileSystemManagerImpl));
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public HttpContentFileSystemManagerImpl(IBspfService srv, IBspfContext context) : base(100)
        {
            this.Service = srv;
            this.Context = context;
        }

        /// <summary>
        /// <see cref="M:OpenHcsBase.Cms.Impl.AbsContentFileSystemManagerImpl.CreateFileSystem(System.IO.FileSystemInfo)" />の実装。
        /// </summary>
        /// <returns>コンテンツのアーカイブファイルへのアクセスを管理する<see cref="T:IContentFileSystem" />のインスタンス。</returns>
        public override async Task<IContentFileSystem> CreateFileSystem(FileSystemInfo archive, LoginUserDto linfo, Server server)
        {
            // The file system is created synchronously on the caller's thread; the Task.Run only
            // hands back the already-built instance.
            var fs = Service.WebServer.CreateFileSystem(archive, null);
            var ret = await Task.Run(() =>
            {
                return fs;
            });

            return ret;
        }

        /// <summary>
        /// <see cref="M:OpenHcsBase.Cms.Impl.AbsContentFileSystemManagerImpl.CreateFileSystem(Content)" />の実装。
        /// </summary>
        /// <returns>コンテンツのアーカイブファイルへのアクセスを管理する<see cref="T:IContentFileSystem" />のインスタンス。</returns>
        public override async Task<IContentFileSystem> CreateFileSystem(Content content, LoginUserDto linfo, Server server)
        {
            //-------------------------
            //sending to task area server
            FileSystemInfo file = GetSavedFile(content,linfo,server.Id);
            // Content that was never stored, or whose stored file or folder was removed, fails
            // here before any file system is built or cached.
            if (!file.Exists) {
                throw new FileNotFoundException ();
            }

            var ret = Service.WebServer.CreateFileSystem(file, content);

            // The Disposed handler is attached before registration, so disposing the returned file
            // system removes it from CacheManager again.
            ret.Disposed += new EventHandler(RemoveFromCache);
            CacheManager.Register(content, ret);

            return ret;
            //=========================
        }

        private void RemoveFromCache(Object fs, EventArgs e)
        {
            this.CacheManager.Remove(fs as IContentFileSystem);
        }

        /// <summary>
        /// <see cref="M:OpenHcsBase.Cms.Impl.AbsContentFileSystemManagerImpl.Save(uuid, FileStream, String)" />の実装。
        /// </summary>
        /// <returns>保存したコンテンツ。</returns>
        public override async Task<Content> Save(string uuid, FileInfo archive, ContentManifest meta, LoginUserDto linfo, Server server)
        {
            // A null login is replaced by the no-login instance, whose UserId then selects the
            // storage folder and owns the content record.
            if(linfo == null)
            {
                linfo = LoginUserDto.InstanceNoLogin;
            }
            //-------------------------
            //server setting.
            FileSystemInfo fileSaved= await SaveToStorage(uuid, archive, meta, linfo, server, false);
            Logger.Info("Content '" + uuid + "' is saved to " + (fileSaved is FileInfo ? "file" : "folder") + " '" + fileSaved.FullName+"'."+((meta != null && meta.IsDownloadRestricted)?" OnlineOnly":" Permanent"));
            //=========================
            DateTime now = DateTime.Now;
            IBspfContext ctx = this.Context;

            if(meta == null)
            {
                meta = new ContentManifest();
            }

            // An existing record for this UUID, user and server is updated in place, which keeps
            // its CreatedAt; only a new record gets now as its creation and last-check times.
            Content current = ctx.PersistenceManager.ContentCacheManager.GetContent(uuid, linfo, server.Id);

            if(current == null)
            {
                Content current2;
                current = current2 = new Content();
                current2.CreatedAt = now;
                current2.LastCheckTimeOnCmsAt = now;
            }

            Com.Pelvitia.Bspf.Lib.Util.ContentUtil.ApplyManifestTo(current, meta, uuid, linfo, server);
            // ダウンロードを制限する場合
            current.IsTemporary = meta.IsDownloadRestricted;

            // Download-restricted content is returned without being registered and without tags,
            // so it has no persisted record, although its archive was already written to disk.
            if(current.IsTemporary)
            {
                return current;
            } else
            {
                IContentCacheManager man = ctx.PersistenceManager.ContentCacheManager;

                man.RegisterOrUpdate(current);
                man.UpdateTags(current, meta.GetTagsAllAsPersistence(current.User));

                // Any cached file system for the content is disposed, so the next CreateFileSystem
                // call opens the newly stored archive.
                IContentFileSystem cache = GetAvailableFileSystemCache(current);
                if(cache != null)
                {
                    cache.Dispose();
                }

                return current;
            }
        }

        //コンテンツをリモートの指定フォルダに保存する処理
        protected virtual async Task<FileSystemInfo> SaveToStorage(string uuid, FileInfo archive, ContentManifest meta, LoginUserDto linfo, Server server, bool temporaryFlag)
        {
            //コンテンツ解凍形態でリモートに保存する
            var fsi = await CreateSavedFile(uuid, linfo, server, meta, archive);
            // The full destination path serves as the lock key when the archive is moved as a
            // file.
            string outputDirectoryName = fsi.FullName;

            // A FileInfo destination means the Epkg archive is kept whole; a DirectoryInfo means
            // the plain archive is unpacked.
            if(fsi is FileInfo)
            {
                await SaveArchiveToStorage(archive, fsi, outputDirectoryName);
            } else
            {
                DirectoryInfo dest = (DirectoryInfo)fsi;      //アーカイブ格納フォルダ。
                ExtractRecursiveWithOverwriting(archive, dest);
                // The uploaded archive is deleted only after extraction succeeds; in the file
                // branch it is moved rather than deleted.
                archive.Delete();
            }
            return fsi;
        }

        /// <summary>
        /// <c>EpkgDecoder</c>を使って、ファイルに上書きしつつアーカイブの中身を展開する。
        /// </summary>
        /// <param name="archive">アーカイブファイル。</param>
        /// <param name="root">アーカイブの展開先フォルダ。</param>
        private static void ExtractRecursiveWithOverwriting(FileInfo archive, DirectoryInfo root)
        {
            using(FileStream fs = archive.OpenRead())
            {
                FileSystemUtil.ExtractRecursiveWithOverwriting(fs, root);
            }
        }

        //アーカイブファイルを扱えるのは１アプリのみなので
        //メモリーキャッシュをしないでFileをそのまま渡す
        //アーカイブファイルをリモートに保存する処理
        protected virtual async Task SaveArchiveToStorage(FileInfo archive, FileSystemInfo fileSaved, string filePath)
        {

            Task moveTask = null;
            // The delete-and-move runs inside the delegate that FileSystemUtil.LockPathAndExecute
            // is given for this path.
            FileSystemUtil.LockPathAndExecute(filePath, this, delegate ()
            {
                moveTask = Task.Run(delegate ()
                {
                    try
                    {
                        // An earlier archive at the destination is removed first, because
                        // FileInfo.MoveTo throws when the target file already exists.
                        if(fileSaved.Exists)
                        {
                            fileSaved.Delete();
                        }
                        archive.MoveTo(fileSaved.FullName);
                    }
                    catch (Exception e)
                    {
                        Logger.Warn("Unexpected error has occurred in moving the file.", e);
                        throw;
                    }
                });
                // Blocking inside the delegate keeps the move within the locked section; a failure
                // surfaces here as an AggregateException.
                moveTask.Wait();
            });

            // moveTask stays null if the delegate was never invoked, so there is then nothing to
            // await.
            if(moveTask != null)
            {
                await moveTask;
            }

        }

        /// <summary>
        /// <see cref="M:OpenHcsBase.Cms.Impl.AbsContentFileSystemManagerImpl.Delete(uuid)" />の実装。
        /// </summary>
        /// <returns>削除に成功したか。キャッシュにない場合も<c>false</c>。</returns>
        public override async Task<bool> Delete(Content content, LoginUserDto login = null)
        {
            // Content without a UUID cannot be located, so nothing is deleted and false is
            // returned.
            if(content == null || String.IsNullOrEmpty(content.ContentUuid))
            {
                return false;
            }

            if(login == null)
            {
                // Without a login, the content's owner is used; content with no UserId cannot be
                // deleted and returns false.
                User user = content.UserId == null ? null : new User { Id = (int)content.UserId };
                if(user == null)
                {
                    return false;
                }
                login = new LoginUserDto(user, null, null);
            }
            Action trial = null;
            FileSystemInfo archive = null;
            try
            {
                // Errors from locating or deleting the stored file are swallowed, so record
                // cleanup in finally still runs.
                archive = GetArchiveFile(content, login);
                trial = delegate ()
                {
                    if(archive != null)
                    {
                        if(archive is DirectoryInfo)
                        {
                            Directory.Delete(archive.FullName, true);
                            return;
                        }
                        archive.Delete();
                    }
                };
                await Task.Run(trial);
            }
            catch
            {
            }
            finally
            {
                // The UserId is filled in from the login first, so assignment removal and cache
                // unregistration see an owner even for content that had none.
                if(content.UserId == null)
                {
                    content.UserId = login.UserId;
                }
                this.Context.PersistenceManager.ContentAssignManager.RemoveByContent(content);
                this.CacheManager.Unregister(content, false);
            }
            // The non-short-circuit | ensures ContentCacheManager.Remove always runs. The result
            // is true if an archive path was found, even if deleting it failed, or if a record was
            // removed.
            return archive != null | this.Context.PersistenceManager.ContentCacheManager.Remove(content);
        }

        /// <seealso cref="M:OpenHcsBase.Cms.Impl.IContentFileSystemManager.GetSavedFile(Content, LoginUserDto)"/>
        public override FileSystemInfo GetSavedFile(Content c, LoginUserDto lu = null, int? serverId = null)
        {
            // コンテンツUUIDに対応するアーカイブキャッシュファイルを生成
            if(serverId == null)
            {
                serverId = c.ServerId;
            }

            // The user comes from the explicit login first, then the content's UserId, then the
            // context's current login. If the content has no ServerId, serverId must be supplied,
            // because the nullable value is cast to int.
            int userId = lu == null ? (c.UserId == null ? Context.LoginInfo.UserId : (int)c.UserId) : lu.UserId;
            DirectoryInfo folder = Context.Settings.GetPathOfArchiveCacheSaved(userId, (int)serverId);
            // For download-restricted content, HTMLApplication content is stored in the not-saved
            // folder and all other types in the online-only folder.
            if(c.IsDownloadRestricted)
            {
                folder = c.ContentTypeAsContentType == Com.Pelvitia.Bspf.Lib.Persistence.CDef.ContentType.HTMLApplication ?
                    Context.Settings.GetPathOfArchiveCacheForNotSavedContents(userId, (int)serverId) :      //HTMLApplicationの場合は、NotSavedフォルダ
                    Context.Settings.GetPathOfArchiveCacheForOnlineOnlyContents(userId, (int)serverId);     //HTML以外のteapの場合は、OnlineOnlyフォルダ
            }
            string path = Path.Combine(folder.FullName, GetArchiveFileName(c.ContentUuid));

            // An existing directory at the path means the content was stored extracted; otherwise
            // a FileInfo is returned, whether or not the file exists.
            if(Directory.Exists(path))
            {
                return new DirectoryInfo(path);
            }else{
                return new FileInfo(path);
            }
        }

        /// <summary>
        /// 保存済みのアーカイブファイルを生成する。
        /// </summary>
        /// <param name="uuid">生成するアーカイブファイルのコンテンツUUID。</param>
        /// <param name="serverId">サーバー登録リストでのID</param>
        /// <returns>生成したファイルシステム操作オブジェクト</returns>
        public async Task<FileSystemInfo> CreateSavedFile(string uuid, LoginUserDto lu, Server sv, ContentManifest meta = null, FileInfo archive = null)
        {

            // The general archive cache path is replaced straight away by the per-user, per-server
            // saved folder.
            DirectoryInfo folder = Context.Settings.GetPathOfArchiveCache();
            folder = Context.Settings.GetPathOfArchiveCacheSaved(lu.UserId, sv.Id);
            if(meta != null && meta.IsDownloadRestricted)
            {
                folder = meta.ContentType == Com.Pelvitia.Bspf.Lib.Persistence.CDef.ContentType.HTMLApplication ?
                    Context.Settings.GetPathOfArchiveCacheForNotSavedContents(lu.UserId, sv.Id) :      //HTMLApplicationの場合は、NotSavedフォルダ
                    Context.Settings.GetPathOfArchiveCacheForOnlineOnlyContents(lu.UserId, sv.Id);     //HTML以外のteapの場合は、OnlineOnlyフォルダ
            }

            string fileName = GetArchiveFileName(uuid);

            // With no archive to inspect, the destination defaults to a single file.
            if(archive != null)
            {
                // 暗号化されているかどうか
                using(var decoder = await Com.Pelvitia.Lib.Secure.Zip.EpkgDecoder.OpenAsync(archive.FullName, null))
                {
                    // An Epkg package is stored as one file, so a folder left from an earlier
                    // extracted version at the same name is removed first.
                    if(await decoder.IsEpkg())
                    {
                        string path = Path.Combine(folder.FullName, fileName);
                        // If removing that folder throws, for example because it is open, the
                        // exception is swallowed and control falls through to the final FileInfo
                        // return.
                        try
                        {
                            if(Directory.Exists(path))
                            {
                                Directory.Delete(path, true);
                            }
                            return new FileInfo(path);
                        }
                        catch
                        {
                            //これが開かれていれば例外。
                        }
                    }
                    else
                    {
                        // A non-Epkg archive will be extracted into a folder, so a file left from
                        // an earlier Epkg version at the same name is deleted first.
                        string path = Path.Combine(folder.FullName, fileName);
                        if(File.Exists(path))
                        {
                            File.Delete(path);
                        }
                        return new DirectoryInfo(path);
                    }
                }
            }
            // Reached when no archive was given, or when folder removal failed in the Epkg branch.
            return new FileInfo(Path.Combine(folder.FullName, fileName));
        }
    }
}
