/*
 * Refreshes a server's common resource package. Update checks whether the cached record needs a
 * server round trip and downloads the archive conditionally on its ETag. It then extracts the
 * archive into the server's common resource directory and parses the manifest. UpdateContentInfo
 * is called only after the manifest parses, and writes the cached content record. Both methods
 * read the Context, Server and LoginInfo state from the base class.
 */
using Com.Pelvitia.Bspf.Lib.Cms;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib.Logic
{
    public class CommonResourceLogic : AbsCmsSessionLogic
    {
        public CommonResourceLogic(IBspfContext c) : base(c)
        {
        }

        public CommonResourceLogic(AbsCmsSessionLogic src, ICmsInterface cmsIf = null, Dto.LoginUserDto login = null, Persistence.Entity.Server sv = null) : base(src, cmsIf, login, sv)
        {
        }

        /// <summary>
        /// 共通資源情報の更新の処理を行う。
        /// </summary>
        /// <returns></returns>
        public async Task<Persistence.Entity.Content> Update()
        {
            // The cached record, which may be null, feeds the freshness check and is returned
            // unchanged on every early exit.
            Persistence.Entity.Content old = Context.PersistenceManager.ContentCacheManager.GetCommonResource(this.Server.Id);
            if (!Util.ContentUtil.IsServerConnectionRequired(Context, old, true))
            {
                Logger.Debug("Common resource is already newer so downloading process is cancelled.");
                return old;
            }

            // The cached ETag, or null when nothing is cached, makes the download conditional. A
            // null result means nothing newer exists.
            var tmpLocalFile = await CmsInterface.DownloadCommonMaterials(this.LoginInfo, old?.ETag);
            if (tmpLocalFile == null)
            {
                Logger.Debug("Common resource is already newest so downloading process is cancelled.");
                return old;
            }
            // The finally block deletes the temporary archive on every path after a successful
            // download, including the early returns for a missing or unreadable manifest. A
            // deletion failure is only logged, so it cannot replace the result or an earlier
            // exception.
            try
            {
                /* まず共通資源を格納したいディレクトリを確保 */
                DirectoryInfo extractDir = Context.Settings.GetPathOfServerCommonResourceDirectory(this.Server.Id);

                /* 対象ディレクトリへ展開、同名ファイルは上書き */
                using (var cmsContentStream = new BufferedStream(tmpLocalFile.OpenRead()))
                {
                    // Extraction overwrites files in place. If the manifest is then missing or
                    // fails to parse, the new files stay on disk while the database record keeps
                    // its old ETag.
                    Util.FileSystemUtil.ExtractRecursiveWithOverwriting(cmsContentStream, extractDir);
                }

                /* マニフェストを読む */
                FileInfo manifestFile = new FileInfo(System.IO.Path.Combine(extractDir.FullName, "demeter_manifest.json"));
                if (!manifestFile.Exists)
                {
                    Logger.Warn($"Manifest file is not found in common resource whose server id is '{this.Server.Id}'.");
                    return old;
                }
                ContentManifest manifest;
                using (var manifestReader = new StreamReader(new BufferedStream(manifestFile.OpenRead()), Encoding.UTF8))
                {
                    try
                    {
                        string jsonString = await manifestReader.ReadToEndAsync();
                        // Any read or parse exception is logged and the old record is returned, so
                        // callers never see the failure.
                        manifest = ContentManifest.GenerateFrom(jsonString);
                    }
                    catch (Exception e)
                    {
                        Logger.Warn($"Loading manifest failed.", e);
                        return old;
                    }
                }

                /* 取得成功時はDB情報を更新 */
                var content = UpdateContentInfo(manifest);

                return content;
            }
            finally
            {
                try
                {
                    tmpLocalFile.Delete();
                }
                catch (Exception e)
                {
                    Logger.Warn("In deleting common resource zip file, unexpected error has occurred.", e);
                }
            }
        }

        private Persistence.Entity.Content UpdateContentInfo(ContentManifest manifest)
        {
            DateTime now = DateTime.Now;

            // The record is read again here rather than passed in from Update.
            var content = Context.PersistenceManager.ContentCacheManager.GetCommonResource(this.Server.Id);
            /* サーバーにあって端末にない場合 */
            if (content == null)
            {
                content = new Persistence.Entity.Content();
            }
            /* サーバーも端末も存在し、かつETagが同じ場合、最終ダウンロード日時とCMS上の最終更新日時を更新する。 */
            else if (content.ETag == manifest.ETag)
            {
                /* タイムスタンプ以外は最新状態である場合はダウンロード処理なしにタイムスタンプ更新して保存して終了 */
                content.DownloadedAt = now;
                // LastCheckTimeOnCmsAt is left untouched in this branch, unlike the new or changed
                // path below.
                content.LastUpdatedOnCmsAt = manifest.UpdatedAtAsDate;
                this.Context.PersistenceManager.ContentCacheManager.RegisterOrUpdate(content);
                return content;
            }

            /* サーバーも端末も存在し、かつETagが異なる場合 */
            content.ETag = manifest.ETag;
            // Name, type and UUID are fixed values, so only ETag, owner, server and timestamps
            // vary between records written here.
            content.ContentName = "CommonResource";
            content.ContentTypeAsContentType = Persistence.CDef.ContentType.ServerCommonMaterials;
            content.ContentUuid = "f-common_materials";
            content.UserId = LoginInfo.UserId;
            content.ServerId = this.Server.Id;
            content.DownloadedAt = now;
            content.LastCheckTimeOnCmsAt = now;
            content.LastUpdatedOnCmsAt = manifest.UpdatedAtAsDate;
            // The same call stores both a newly created record and a changed existing one.
            this.Context.PersistenceManager.ContentCacheManager.RegisterOrUpdate(content);
            return content;
        }
    }
}
