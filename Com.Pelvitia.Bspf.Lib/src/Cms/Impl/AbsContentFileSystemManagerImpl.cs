/*
 * Provides the shared part of a content file system manager: a size-limited cache of open file
 * systems plus helpers that work out where archives live. Creating, saving, deleting and locating
 * saved files are left to subclasses, while cache lookups, ReleaseAll and Dispose delegate to the
 * cache manager built in the constructor. Saved data is laid out as user id, server id, then a tmp
 * or saved folder, with a missing server treated as id 1 in both the path helper and the cache
 * lookup.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Security.Cryptography;
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Cms.Dto;
using Com.Pelvitia.Bspf.Lib.Util;

namespace Com.Pelvitia.Bspf.Lib.Cms.Impl
{
    /// <summary>
    /// コンテンツファイルシステムの生成/管理を行うマネージャの実装
    /// </summary>
    public abstract class AbsContentFileSystemManagerImpl : IContentFileSystemManager
    {
        /// <summary>
        /// 一時データディレクトリＩＤ
        /// </summary>
        public const string DIRNAME_TEMPORARY = "tmp";

        /// <summary>
        /// 保持データディレクトリＩＤ
        /// </summary>
        public const string DIRNAME_PERMANENT = "saved";

        /// <summary>
        /// キャッシュマネージャ
        /// </summary>
        protected readonly ContentFileSystemCacheManager CacheManager;

        /// <inheritdoc/>
        public abstract Task<IContentFileSystem> CreateFileSystem(FileSystemInfo archive, LoginUserDto linfo, Server server);

        /// <inheritdoc/>
        public abstract Task<IContentFileSystem> CreateFileSystem(Content content, LoginUserDto linfo, Server server);

        /// <inheritdoc/>
        public abstract Task<Content> Save(string uuid, FileInfo archive, ContentManifest meta, LoginUserDto linfo, Server server);

        /// <inheritdoc/>
        public abstract Task<bool> Delete(Content content, LoginUserDto login = null);

        /// <inheritdoc/>
        public abstract FileSystemInfo GetSavedFile(Content c, LoginUserDto lu = null, int? serverId = null);
        
        /// <summary>
        /// インスタンスを生成します
        /// </summary>
        /// <param name="capacity">限界保持数</param>
        protected AbsContentFileSystemManagerImpl(int capacity = 100)
        {
            // The capacity, 100 unless given, is handed to the cache manager as its retention
            // limit.
            this.CacheManager = new ContentFileSystemCacheManager(capacity);
        }

        /// <inheritdoc/>
        public ICollection<IContentFileSystem> ReleaseAll()
        {
            return this.CacheManager.Clear();
        }
    
        /// <summary>
        /// IContentFileSystemManager#Dispose の明示的な実装
        /// </summary>
        public void Dispose()
        {
            // Disposal only empties the cache; the released file systems returned by ReleaseAll
            // are dropped.
            this.ReleaseAll();
        }

        /// <inheritdoc/>
        public virtual string GetRelativePathOfSavedFolder(LoginUserDto lu, Server sv, bool tmp = true)
        {
            // For user 5 and no server with tmp true this yields 5/1/tmp, joined with the platform
            // separator.
            return Path.Combine(lu.UserId.ToString(), (sv == null ? 1 : sv.Id).ToString(), tmp ? DIRNAME_TEMPORARY : DIRNAME_PERMANENT);
        }

        /// <inheritdoc/>
        public virtual string GetArchiveFileName(string uuid)
        {
            return uuid + ".zip";
        }

        /// <inheritdoc/>
        public virtual FileSystemInfo GetArchiveFile(Content content, LoginUserDto lu)
        {
            // No server id is passed, so GetSavedFile sees its default of null.
            return this.GetSavedFile(content, lu);
        }

        /// <inheritdoc/>
        public IContentFileSystem GetContentOfAvailableFileSystemCahce(string uuid, int uid, Server server)
        {
            return this.CacheManager.GetAvailableFileSystemCache(uuid, uid, server == null ? 1 : server.Id);
        }

        /// <inheritdoc/>
        public IContentFileSystem GetAvailableFileSystemCache(Content c)
        {
            // Content without both a user id and a server id cannot form a cache key, so the cache
            // is not consulted.
            if (c.UserId == null || c.ServerId == null) return null;
            return this.CacheManager.GetAvailableFileSystemCache(c.ContentUuid, c.UserId.Value, c.ServerId.Value);
        }

        /// <inheritdoc/>
        public IContentFileSystem GetAvailableFileSystemCacheByUrl(Uri url)
        {
            return this.CacheManager.GetAvailableFileSystemCacheByUrl(url);
        }

        /// <inheritdoc/>
        public virtual int? GetServerIdFromArchive(FileSystemInfo archive)
        {
            int ret;
            // The grandparent folder of the archive holds the server id, e.g. root/5/2/saved/x.zip
            // gives 2.
            var tmp = Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(archive.FullName)));
            if (int.TryParse(tmp, out ret)) return ret;
            // Falls back one level higher for an archive nested in an extra folder, e.g.
            // root/5/2/tmp/u/x gives 2; if neither name is numeric the result is null.
            tmp = Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(archive.FullName))));
            if (int.TryParse(tmp, out ret)) return ret;
            return null;
        }

    }
}
