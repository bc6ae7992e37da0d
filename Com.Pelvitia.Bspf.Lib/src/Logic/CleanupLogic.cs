/*
 * Removes stale data reached through the Bspf context: expired cached contents, the logged-in
 * user's local storage records, temporary files, and tmp directories inside the archive cache.
 * Execute runs three steps in order. First it deletes expired contents concurrently through the
 * content file system manager. Then it calls ReleaseAll on that manager. Finally it empties the
 * temporary directory of anything created before the call. The archive cache is walked as
 * root/account/user/tmp, and the class keeps no state of its own beyond the logger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Persistence.Dao.Storage;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using log4net;

namespace Com.Pelvitia.Bspf.Lib.Logic
{
    /// <summary>
    /// クリーンアップ処理のロジッククラス
    /// </summary>
    public class CleanupLogic : AbsBspfLogic
    {
        /// <summary>
        /// ロガー
        /// </summary>
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(CleanupLogic));

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="context">Bspfコンテキスト</param>
        public CleanupLogic(IBspfContext context)
            : base(context)
        {
        }

        /// <summary>
        /// クリーンアップ処理を非同期実行する。
        /// </summary>
        /// <returns></returns>
        public async Task<CleanupLogic> Execute()
        {
            // Awaited first, so every expired-content deletion has finished before ReleaseAll is
            // called on the same manager.
            await DeleteExpiredContents();

            ICollection<IContentFileSystem> fsCloseFailureList =
                this.Context.ContentFileSystemManager.ReleaseAll();
            // The logged number is the size of the collection ReleaseAll returns.
            Logger.Info("Release " + fsCloseFailureList.Count + " filesystem cache.");

            // A zero span makes the cutoff the current time, so everything created before this
            // moment is removed; nothing happens when the context has no Server.
            await DeleteTemporaryFiles(new TimeSpan(0, 0, 0));

            // Returns itself so calls can be chained.
            return this;
        }

        /// <summary>
        /// 共通ローカルファイルを削除する
        /// </summary>
        public CleanupLogic DeleteCommonLocalStorage()
        {
            ILocalStorageDao dao = this.Context.PersistenceManager.StorageSqlHelper.GetLocalStorageDao();
            // Only the logged-in user's local storage records are removed.
            dao.DeleteAllByUserId(this.Context.LoginInfo.UserId);

            return this;
        }

        /// <summary>
        /// 期限切れのコンテンツを削除する
        /// </summary>
        /// <returns>削除したCMS情報の数</returns>
        public async Task<int> DeleteExpiredContents()
        {
            IContentCacheManager manager = this.Context.PersistenceManager.ContentCacheManager;
            IList<Content> list = manager.GetExpiredList(null, null);
            // With no expired content, no file system work is started and zero is returned.
            if (list.Count > 0)
            {
                // 削除処理を非同期で実行して、1コンテンツずつのI/Oの時間を短くする。
                IContentFileSystemManager fileSystemManager = this.Context.ContentFileSystemManager;
                List<Task> taskList = new List<Task>(list.Count);
                foreach (Content content in list)
                {
                    // Each Delete is started without awaiting, so all deletions run concurrently
                    // instead of one after another.
                    taskList.Add(fileSystemManager.Delete(content, null));
                }

                // If any deletion fails, the await rethrows only after all tasks finish, and the
                // count below is neither logged nor returned.
                await Task.WhenAll(taskList);

                Logger.Info("Delete " + list.Count + " expired contents.");
            }

            // This is the number of contents found expired, which equals the number of delete
            // calls started.
            return list.Count;
        }

        /// <summary>
        /// TMP配下のファイルを削除する。
        /// SERVERの場合はアーカイブキャッシュTMP以下のディレクトリも削除する。
        /// </summary>
        /// <param name="than">削除対象ファイルの判定基準。このTimeSpanよりも生成日時が古いものが削除される。</param>
        /// <returns></returns>
        public async Task DeleteTemporaryFiles(TimeSpan? than = null)
        {
            // Without a Server, neither the temporary directory nor the archive cache is touched.
            if (this.Context.Server == null)
            {
                return;
            }

            if (!than.HasValue)
            {
                than = TimeSpan.Zero;
            }

            // With than = 2 hours at 12:00, the cutoff is 10:00, so an entry created at 9:30 is
            // deleted and one created at 10:30 is kept.
            DateTime? notDeleted = DateTime.Now - than;

            // The blocking file work runs on a thread pool thread. No exception is caught here, so
            // a failing delete faults the returned task and skips the archive cleanup.
            // ClearArchiveTemporayDirectories, by contrast, catches and logs its own errors.
            await Task.Run(() =>
            {
                DirectoryInfo path = this.Context.Settings.GetPathOfTemporaryDirectory();

                // 配下のファイル、ディレクトリを削除する。(日時指定可)
                foreach (FileInfo file in path.GetFiles())
                {
                    // ファイルの作成日時が指定した期間なら削除
                    if (notDeleted == null || file.CreationTime < notDeleted)
                    {
                        file.Delete();
                        Logger.Info("Delete '" + file.FullName + "'.");
                    }
                }

                foreach (DirectoryInfo directory in path.GetDirectories())
                {
                    // ディレクトリの作成日時が指定した期間なら削除
                    if (notDeleted == null || directory.CreationTime < notDeleted)
                    {
                        // The recursive delete removes all contents, whatever their own creation
                        // times.
                        directory.Delete(true);
                    }
                }

                // アーカイブキャッシュ内tmp以下の一時コンテンツを削除する。
                this.ClearArchiveTemporayDirectories(than);
            });
        }

        /// <summary>
        /// アーカイブキャッシュ内tmp以下の一時コンテンツを削除する。
        /// </summary>
        /// <param name="than">削除対象ファイルの判定基準。このTimeSpanよりも生成日時が古いものが削除される。</param>
        /// <returns></returns>
        public int ClearArchiveTemporayDirectories(TimeSpan? than = null)
        {
            // Uses the same defaulting and cutoff as DeleteTemporaryFiles, but does not check for
            // a Server when called directly.
            if (than == null)
            {
                than = TimeSpan.Zero;
            }

            DateTime? notDeleted = DateTime.Now - than;

            DirectoryInfo archiveCacheRoot = this.Context.Settings.GetPathOfArchiveCache();
            int fileDeleteCount = 0;
            int dirDeleteCount = 0;
            try
            {
                // Looks exactly three levels down: account, then user, then a directory named tmp.
                foreach (DirectoryInfo account in archiveCacheRoot.GetDirectories())
                {
                    foreach (DirectoryInfo user in account.GetDirectories())
                    {
                        // アーカイブキャッシュ配下の全てのtmpディレクトリ
                        foreach (DirectoryInfo tmpDir in user.GetDirectories("tmp"))
                        {
                            // プロジェクトコンテンツ部分。「/{account}/{user}/tmp/{project_id}_web--sample--sjis/」
                            foreach (DirectoryInfo projectDir in tmpDir.GetDirectories())
                            {
                                // 作成日時が指定した判定基準内なら削除
                                if (notDeleted == null || projectDir.CreationTime < notDeleted)
                                {
                                    // Age is judged on the project directory itself; once it is
                                    // older than the cutoff, everything beneath it goes.
                                    projectDir.Delete(true);
                                    dirDeleteCount++;
                                }
                            }

                            foreach (FileInfo file in tmpDir.GetFiles())
                            {
                                // 作成日時が指定した判定基準内なら削除
                                if (notDeleted == null || file.CreationTime < notDeleted)
                                {
                                    file.Delete();
                                    fileDeleteCount++;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends the whole walk, not just the current entry; the counts
                // reached so far are still logged and returned.
                Logger.Error("Unexpected error has occurred in ClearCacheTemporaryDirectory.", e);
            }

            // ログ
            Logger.Info("Delete temporary caches " + fileDeleteCount + " files and " + dirDeleteCount + " directories.");

            // Returns the total of deleted files and directories, for example 3 directories and 2
            // files give 5.
            return dirDeleteCount + fileDeleteCount;
        }

        /// <summary>
        /// アーカイブキャッシュ内のonline_onlyディレクトリを削除する。
        /// </summary>
        /// <returns></returns>
        public int ClearOnlineOnlyDirectories()
        {
            // クリアするアーカイブ直下
            DirectoryInfo archiveCacheRoot = this.Context.Settings.GetPathOfArchiveCache();
            int fileDeleteCount = 0;
            int dirDeleteCount = 0;
            try
            {
                foreach (DirectoryInfo account in archiveCacheRoot.GetDirectories())
                {
                    foreach (DirectoryInfo user in account.GetDirectories())
                    {
                        foreach (DirectoryInfo tmpDir in user.GetDirectories("tmp"))
                        {
                            // online_only directories are removed regardless of age.
                            foreach (DirectoryInfo onlyOnlyDir in tmpDir.GetDirectories("online_only"))
                            {
                                onlyOnlyDir.Delete(true);
                                dirDeleteCount++;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // As above, the first failure stops the walk, and the partial count is returned.
                Logger.Error("Unexpected error has occurred in ClearCacheTemporaryDirectory.", e);
            }

            // ログ
            Logger.Info("Delete online only caches " + fileDeleteCount + " files and " + dirDeleteCount + " directories.");
            return dirDeleteCount + fileDeleteCount;
        }
    }
}
