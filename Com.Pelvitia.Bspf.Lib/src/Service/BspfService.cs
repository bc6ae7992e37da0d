/*
 * Builds and owns the library's shared runtime. At construction it gets settings from the
 * subclass, opens the main, logging and storage SQLite helpers, and creates the main context. It
 * then starts an HTTP file-system server on that context's port and creates and initializes a
 * fixed list of background daemons. Contexts created later share the same three database helpers.
 * Server switches and context selection are announced through the OnBspfMessage event, and Dispose
 * releases daemons first, then the web server, settings and databases.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Cms.Impl;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Service.Daemon;
using Com.Pelvitia.Bspf.Lib.Service.Http;
using Com.Pelvitia.Bspf.Lib.Persistence;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Util;
using log4net;
using Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Dto;


namespace Com.Pelvitia.Bspf.Lib.Service {
    /// <summary>
    /// BSPF共通サービスモジュール
    /// </summary>
    public abstract class BspfService : IBspfService, IDisposable, IPasswordResolver {
        /// <summary>
        /// 設定情報の生成
        /// </summary>
        protected abstract IBspfSettings CreateSettingDto();

        /// <summary>
        /// メインのサーバ
        /// </summary>
        public HttpFileSystemWebServer WebServer { get; protected set; }

        /// <summary>
        /// メインコンテキスト
        /// </summary>
        public IBspfContext ContextMain { get; protected set; }

        /// <summary>
        /// オフラインかどうか
        /// </summary>
        public bool IsOffline => !ConnectionCheckDaemon.IsOnline;

        /// <summary>
        /// Cookies
        /// </summary>
        public virtual BspfCookieManager CookieManager { get; protected set; }


        /// <summary>
        /// 設定情報
        /// </summary>
        public IBspfSettings Setting { get; protected set; }

        /// <summary>
        /// コンテキスト情報
        /// </summary>
        public IContextManager ContextManager { get; protected set; }


        /// <summary>
        /// メインDB
        /// </summary>
        protected BspfSqliteOpenHelper SqlOpenHelper { get; set; }


        /// <summary>
        /// ロギングDB
        /// </summary>
        protected LoggingSqliteOpenHelper LoggingSqlHelper { get; set; }


        /// <summary>
        /// ストレージDB
        /// </summary>
        protected StorageSqliteOpenHelper StorageSqlHelper { get; set; }

        /// <summary>
        /// 接続デーモン
        /// </summary>
        public ConnectionCheckDaemon ConnectionCheckDaemon { get; protected set; }

        /// <summary>
        /// 非同期デーモン一覧
        /// </summary>
        private readonly IList<AbsBspfDaemon> Daemons = new List<AbsBspfDaemon>();

        /// <summary>
        /// Delegates to the connection daemon and awaits its answer; passing false makes the daemon
        /// skip its API key check, which is how RequestServerChanged calls it after switching
        /// servers.
        /// </summary>
        public async Task<bool> UpdateConnectability(bool apikeyCheck = true) {
            return await ConnectionCheckDaemon.UpdateConnectionStatus(apikeyCheck);
        }


        /// <summary>
        /// Each daemon is assigned here during construction and also added to the private Daemons
        /// list, so Dispose reaches them through that list rather than through these properties.
        /// </summary>
        public HtmlAppLogSendingDaemon HtmlAppLogSendingDaemon { get; protected set; }
        public OperationLogSendingDaemon OperationLogSendingDaemon { get; protected set; }
        public ContentStatusUpdateDaemon ContentStatusUpdateDaemon { get; protected set; }
        public ContentDownloadDaemon ContentDownloadDaemon { get; protected set; }
        public SelfUpdateCheckDaemon SelfUpdateCheckDaemon { get; protected set; }


        // ブロードキャストメッセージのハンドラ
        public event EventHandler<BspfMessageArgs> OnBspfMessage;
        /// <summary>
        /// With no subscribers the message is simply dropped; otherwise every attached handler is
        /// invoked synchronously with this service as sender.
        /// </summary>
        public void SendBspfMessage(BspfMessageArgs arg) {
            if (OnBspfMessage == null)
                return;
            OnBspfMessage(this, arg);
        }




        /// <summary>
        /// Order matters here: settings must exist before database paths are read, the helpers
        /// before CreateContext wraps them in a persistence manager, and the main context before
        /// the web server reads its port. Daemons come last because their Context property reads
        /// ContextMain.
        /// </summary>
        public BspfService() {
            // 各種データベースの定義
            Setting = CreateSettingDto();
            SqlOpenHelper = new BspfSqliteOpenHelper(Setting.GetPathOfMainDatabase().FullName, 1);
            LoggingSqlHelper = new LoggingSqliteOpenHelper(Setting.GetPathOfLoggingDatabase().FullName, 1);
            StorageSqlHelper = new StorageSqliteOpenHelper(Setting.FileOfCommonLocalStorage.FullName, 1);

            // メインコンテキストの初期化
            ContextManager = new BspfContextManagerDto();
            // Passing no source makes this a root context: it starts logged out and, if a server
            // base URL is configured, gets a server record loaded or created from the database.
            ContextMain = CreateContext(null, "context_main");
            ContextMain.PersistenceManager.CleanupOnApplicationRestart();

            // WebServerの初期化
            WebServer = new HttpFileSystemWebServer(ContextMain.Settings.PortOfHttpFilesystem, this);


            CookieManager = new BspfCookieManager();



            // 各種デーモンの生成
            Daemons.Add(ConnectionCheckDaemon = new ConnectionCheckDaemon());
            Daemons.Add(HtmlAppLogSendingDaemon = new HtmlAppLogSendingDaemon());
            Daemons.Add(OperationLogSendingDaemon = new OperationLogSendingDaemon());
            Daemons.Add(ContentStatusUpdateDaemon = new ContentStatusUpdateDaemon());
            Daemons.Add(ContentDownloadDaemon = new ContentDownloadDaemon());
            Daemons.Add(SelfUpdateCheckDaemon = new SelfUpdateCheckDaemon());
            // デーモンの開始
            foreach (var daemon in Daemons) {
                // Initialize hands each daemon this service and then runs its OnInit; timer
                // daemons create their timers there, so background work can begin before this
                // constructor returns.
                daemon.Initialize(this);
            }
        }


        #region "コンテキスト操作"


        /// <summary>
        /// Every context gets its own persistence, content file-system, action and web-view
        /// managers, but its persistence manager wraps the service's shared database helpers. The
        /// context is registered with ContextManager before its server and login are set. With a
        /// source, the server and login are copied from it and the method returns early. Otherwise
        /// the context starts logged out, and its server comes from the configured base URL, or
        /// stays unset when that URL is null or empty.
        /// </summary>
        public virtual IBspfContext CreateContext(IBspfContext src = null, String title = null) {
            var context = new BspfContextDto(this, null) {
                Title = title
            };

            context.PersistenceManager = new BspfPersistenceManagerImpl(context, SqlOpenHelper, LoggingSqlHelper, StorageSqlHelper);
            context.ContentFileSystemManager = new HttpContentFileSystemManagerImpl(this, context);
            context.ActionProcessorManager = new SimpleActionProcessorManager();
            // CreateWebViewManager is virtual, so a subclass can supply a different web view
            // manager; it runs after the other managers are assigned.
            context.WebViewManager = CreateWebViewManager(context);

            ContextManager.Add(context);

            if (src != null) {
                // リソースを共有
                context.Server = src.Server;
                context.ChangeLoginInfo(src.LoginInfo);
                return context;
            }
            context.ChangeLoginInfo(LoginUserDto.InstanceNoLogin);

            // メインコンテキストの場合は、サーバ上のデータを設ける
            String url = Setting.UrlBaseOfServer;
            if (String.IsNullOrEmpty(url)) {
                return context;
            }

            // Only reached for a root context with a non-empty base URL; the server DAO returns
            // the stored record for that URL or creates one.
            context.Server = context.PersistenceManager.SqlHelper.GetServerDao().LoadOrCreateServer(url);
            return context;
        }
        public virtual IWebViewManager CreateWebViewManager(IBspfContext context) {
            var wvm = new Win8WebViewManagerImpl(context);
            return wvm;
        }

        #endregion
        #region "Help methods"

        // ログ出力先
        private static readonly ILog Logger = LogManager.GetLogger(typeof(BspfService));



        #endregion
        #region "Dispose周り"

        /// <summary>
        /// Each step is wrapped separately so that a failure in one daemon or resource does not
        /// stop the rest from being released. Daemons are stopped first, before the web server,
        /// settings and database helpers they were given through this service.
        /// </summary>
        public virtual void Dispose() {
            // 各種デーモンの停止
            foreach (var daemon in Daemons) {
                try {
                    daemon.Dispose();
                } catch {
                    // ignored
                }
            }
            // WebServerの停止
            try {
                WebServer.Dispose();
            } catch {
                // ignored
            }
            // 設定の開放
            try {
                Setting.Dispose();
            } catch {
                // ignored
            }
            // データベースの開放
            try {
                SqlOpenHelper.Dispose();
            } catch {
                // ignored
            }
            try {
                LoggingSqlHelper.Dispose();
            } catch {
                // ignored
            }
            try {
                StorageSqlHelper.Dispose();
            } catch {
                // ignored
            }
        }


        #endregion
        #region "コンテンツの取扱"

        /// <summary>
        /// Reads the server id stored in the archive via the main context, looks that server up in
        /// the server cache, and decrypts its archive key with its salt. Returns null when the
        /// archive has no server id, the server is unknown, or it has no archive key; src is not
        /// used.
        /// </summary>
        public byte[] GetPassword(FileInfo file, object src = null) {
            var id = ContextMain.ContentFileSystemManager.GetServerIdFromArchive(file);
            if (id == null)
                return null;
            // The id is nullable; the cast is only reached after the null check above.
            var server = ContextMain.PersistenceManager.ServerCacheManager.GetServerById((int)id);
            if (server == null)
                return null;
            if (server.ArchiveKey != null)
                return EncryptUtil.Decrypt(server.ArchiveKeyAsBytes, server.ArchiveKeySaltAsBytes);
            return null;
        }

        #endregion
        #region "ページ制御"


        public void RequestRemoveContextAll() {
        }

        /// <summary>
        /// An unknown id is ignored with no message; a known one is broadcast as a
        /// context-selection message carrying that context.
        /// </summary>
        public void RequestContextSelected(String id) {
            var context = ContextManager[id];
            if (context == null) {
                // Do nothing.
                return;
            }

            var msg = new BspfMessageArgs(context, BspfMessageArgs.MSG_CONTEXT_SELECTION, null);
            SendBspfMessage(msg);
        }

        /// <summary>
        /// Being async void, callers cannot await it, and the broadcast only happens after the
        /// connectivity check finishes. A null target is ignored, and a null context defaults to
        /// the main context. When c is not a BspfContextDto, the server is still registered but not
        /// assigned, no connectivity check runs, and the message carries a null context.
        /// </summary>
        public async void RequestServerChanged(Server toServer, IBspfContext c = null, bool createAndBroadcast = true) {
            if (toServer == null)
                return;

            if (c == null) {
                c = ContextMain;
            }
            var cDto = c as BspfContextDto;

            // Create a new server entry or target server or get it from DB.
            var server = LoadOrCreateServer(c, toServer);

            // Re-connect.
            if (cDto != null) {
                cDto.Server = server;
                // The result only feeds the log line below; the server change proceeds whether or
                // not the new server is reachable.
                var connectable = await UpdateConnectability(false);
                Logger.Info("Server has changed to '" + toServer.Origin + "' and broadcast, " + (connectable? "Connectable.": "Not connectable."));
            }
            // Login is reset on the main context even when c is another context, so any server
            // change logs the main context out.
            ContextMain.ChangeLoginInfo(LoginUserDto.InstanceNoLogin);
            // Notify to the UI thread which context's server has changed to what.
            var msg = new BspfMessageArgs(cDto, BspfMessageArgs.MSG_SERVER_CHANGED, server);
            // The payload is the server actually assigned, which may be an existing cached record
            // rather than toServer itself.
            SendBspfMessage(msg);

        }

        /// <summary>
        /// Matches the target's Origin against the server cache and returns an existing entry
        /// unchanged. Otherwise toServer itself is mutated (ServerType set to 1, Id set to -1),
        /// inserted through the cache, and that same object is returned.
        /// </summary>
        protected Server LoadOrCreateServer(IBspfContext c, Server toServer) {
            // Find target server in DB.
            var server = c.PersistenceManager.ServerCacheManager.GetServerByUrl(toServer.Origin);

            // No change if the server is already managed.
            if (server != null) {
                return server;
            }

            // Add a new server entry.
            toServer.ServerType = 1;
            toServer.Id = -1;
            c.PersistenceManager.ServerCacheManager.InsertOrUpdate(toServer);

            return toServer;

        }
        #endregion
    }
}
