/*
 * Assembles the persistence layer: it keeps the application context and three Sqlite helpers, and
 * builds every sub-manager from the context in the constructor. Each sub-manager is exposed
 * through a property with a protected setter, so a subclass can replace it after construction.
 * CleanupOnApplicationRestart fans out to the sub-managers that need restart cleanup, and
 * ApplyNotifyUserChanged does nothing.
 */
using Com.Pelvitia.Bspf.Lib.Persistence;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Dto;
using log4net;

namespace Com.Pelvitia.Bspf.Lib.Cms.Impl
{
    /// <summary>
    /// Sqlite を搭載した BSPFプラットフォームが提供する永続性データ制御処理の実装.
    /// </summary>
    public class BspfPersistenceManagerImpl : IPersistenceManager
    {
        /// <summary>コンテキスト</summary>
        public readonly IBspfContext Context;

        /// <summary>
        /// Sqlite ヘルパ.
        /// OverRide要
        /// </summary>
        public virtual BspfSqliteOpenHelper SqlHelper
        {
            // Set from the constructor argument as given; because the property is virtual, a
            // subclass may supply its own.
            get;
            protected set;
        }

        /// <summary>
        /// ログ記録用 Sqlite ヘルパ
        /// </summary>
        public virtual LoggingSqliteOpenHelper LoggingSqlHelper
        {
            get;
            protected set;
        } 

        /// <summary>
        /// ストレージ情報記録用 Sqlite ヘルパ
        /// </summary>
        public virtual StorageSqliteOpenHelper StorageSqlHelper
        {
            get;
            protected set;
        }

        /// <summary>
        /// インスタンスを生成する
        /// </summary>
        /// <param name="context">アプリケーション情報</param>
        /// <param name="helper">Sqliteヘルパインスタンス</param>
        /// <param name="logHelper">操作ログ記録用 Sqliteヘルパインスタンス</param>
        /// <param name="stHelper">ストレージログ記録用 Sqliteヘルパインスタンス</param>
        public BspfPersistenceManagerImpl(IBspfContext context, BspfSqliteOpenHelper helper, LoggingSqliteOpenHelper logHelper, StorageSqliteOpenHelper stHelper)
        {
            this.Context = context;
            this.SqlHelper = helper;

            // Every sub-manager receives only the context; none is given the helper instances
            // passed to this constructor.
            this.UserCacheManager = new SqliteUserCacheManagerImpl(context);
            this.ContentCacheManager = new SqliteContentCacheManagerImpl(context);
            this.ServerCacheManager = new SqliteServerCacheManagerImpl(context);
            this.ContentAssignManager = new SqliteContentAssignManagerImpl(context);
            this.DownloadStateManager = new SqliteDownloadStateManagerImpl(context);
            // Unlike its neighbours, the realtime download state uses the Memory-prefixed
            // implementation rather than a Sqlite one.
            this.RealtimeDownloadStateManager = new MemoryRealtimeDownloadStateManagerImpl(context);
            this.BatchDownloadManager = new SqliteBatchDownloadManagerImpl(context);
            this.HtmlAppLogManager = new SqliteHtmlAppLogManagerImpl(context);
            this.OperationLogManager = new SqliteOperationLogManagerImpl(context);
            
            // The logging and storage helpers are stored after the sub-managers are built, and
            // nothing in this constructor reads them.
            this.LoggingSqlHelper = logHelper;
            this.StorageSqlHelper = stHelper;
        }

        /// <inheritdoc/>
        public IUserCacheManager UserCacheManager
        {
            // The sub-manager properties from here on share one pattern: public getter, protected
            // setter, assigned once in the constructor.
            get;
            protected set;
        }

        /// <inheritdoc/>
        public IContentCacheManager ContentCacheManager
        {
            get;
            protected set;
        }

        /// <inheritdoc/>
        public IServerCacheManager ServerCacheManager
        {
            get;
            protected set;
        }

        /// <inheritdoc/>
        public IContentAssignManager ContentAssignManager
        {
            get;
            protected set;
        }

        /// <inheritdoc/>
        public IDownloadStateManager DownloadStateManager
        {
            get;
            protected set;
        }

        /// <inheritdoc/>
        public IRealtimeDownloadStateManager RealtimeDownloadStateManager
        {
            get;
            protected set;
        }

        /// <inheritdoc/>
        public IBatchDownloadManager BatchDownloadManager
        {
            get;
            protected set;
        }

        /// <inheritdoc/>
        public IHtmlAppLogManager HtmlAppLogManager
        {
            get;
            protected set;
        }

        /// <inheritdoc/>
        public IOperationLogManager OperationLogManager
        {
            get;
            protected set;
        }

        /// <inheritdoc/>
        public void CleanupOnApplicationRestart()
        {
            // The calls run in this order with no exception handling, so a failure in one skips
            // every cleanup after it.
            this.DownloadStateManager.CleanupOnApplicationRestart();
            this.BatchDownloadManager.CleanupOnApplicationRestart();
            this.HtmlAppLogManager.CleanupOnApplicationRestart();
            this.OperationLogManager.CleanupOnApplicationRestart();
            // The user cache is cleaned through CleanupUserCache; the content, server, assignment
            // and realtime download managers get no restart cleanup here.
            this.UserCacheManager.CleanupUserCache();
        }

        /// <inheritdoc/>
        public void ApplyNotifyUserChanged(LoginUserDto userNew)
        {
        }
    }
}
