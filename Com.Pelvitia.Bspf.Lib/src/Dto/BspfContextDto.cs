/*
 * Holds the state of one workspace context: the service it belongs to, its manager objects, the
 * server it talks to and the logged-in user. The constructor numbers each instance from a static
 * counter and creates the tag and task managers itself. The WebView, persistence, content file and
 * action processor managers stay null until assigned through their setters. Changes to the server
 * and login are made under a lock on the instance, and login changes raise LoginStatusChanged
 * after the lock is released. Dispose releases the tag, task and WebView managers, each in its own
 * try block.
 */
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Cordova.Plugin;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System;
using System.Threading.Tasks;
using EventHandler = System.EventHandler;

namespace Com.Pelvitia.Bspf.Lib.Dto
{
    public class BspfContextDto : IBspfContext, IDisposable
    {
        /**
         * コンテキストインスタンスごとにユニークな名前を付けるためのナンバリングカウント。
         */
        protected static int InstanceCount;

        /** インスタンスごとにユニークな名前（コンテキストID）。 */
        public readonly int InstanceId;

        /// <summary>
        /// Set once in the constructor: the given name, or "context_" followed by InstanceId when
        /// the name is null.
        /// </summary>
        public string Id { get; protected set; }

        /** サービスオブジェクトの参照。 */
        public IBspfService Service { get; private set; }

        /// <summary>
        /// Delegates to the service on every read, so the value follows the service's current
        /// connection state rather than a snapshot.
        /// </summary>
        public bool IsOffline => Service.IsOffline;

        /// <summary>
        /// The default is the negation of IsOffline; subclasses may override it.
        /// </summary>
        public virtual bool IsOnline => !IsOffline;

        /** タイトルバー表示タイトル。 */
        public string Title { get; set; }

        /**
         * サービスの接続状態を更新する。
         */
        public async Task<bool> UpdateConnectability()
        {
            // Always passes true to the service and returns whatever the service reports.
            return await Service.UpdateConnectability(true);
        }

        /**
         * WebView制御クラスオブジェクト。
         */
        public virtual IWebViewManager WebViewManager { get; set; }

        /**
         * Persistence管理クラスオブジェクト。
         */
        public virtual IPersistenceManager PersistenceManager { get; set; }

        /**
         * コンテンツファイル管理クラスオブジェクト。
         */
        public virtual IContentFileSystemManager ContentFileSystemManager { get; set; }

        /**
         * サービスの設定情報。
         */
        public virtual IBspfSettings Settings => Service.Setting;

        /**
         * タグ管理クラスオブジェクト。
         */
        public virtual ITagManager TagManager { get; set; }

        /**
         * タスク管理クラスオブジェクト。
         */
        public virtual ITaskManager TaskManager { get; set; }

        /**
         * Cordova機能管理クラスオブジェクト。
         */
        public virtual IActionProcessorManager ActionProcessorManager { get; set; }

        /**
         * WebView に表示しているコンテンツの URL。
         */
        public Uri Url => WebViewManager.Url;

        /** （今）接続するサーバ。 */
        public Server Server { get; set; }

        /**
         * 接続サーバを変更する。
         */
        public Server ChangeServer(Server sv)
        {
            // A null server is rejected before the swap, so this method never leaves Server null.
            if (sv == null)
            {
                throw new ArgumentException("Server is required.");
            }

            lock (this)
            {
                // Returns the previous server, which is null on the first call if Server was never
                // set.
                var current = Server;
                Server = sv;
                return current;
            }
        }

        /**
         * 認証（ログイン）したユーザ情報。
         */
        public virtual LoginUserDto LoginInfo { get; protected set; }

        /**
         * ワークスペースが認証したユーザを変更する。
         */
        public virtual LoginUserDto ChangeLoginInfo(LoginUserDto loginNew)
        {
            // The finally block raises LoginStatusChanged even when the persistence notification
            // or the context removal throws.
            try
            {
                lock (this)
                {
                    var loginOld = LoginInfo;
                    // Contexts are removed only when a user was already logged in and the UserId
                    // differs; a first login (loginOld null) or a re-login by the same user keeps
                    // them.
                    if (loginOld != null && loginOld.UserId != loginNew.UserId)
                    {
                        // ログインユーザが変更された時点でタブは全て廃棄する。
                        Service.RequestRemoveContextAll();
                    }

                    // PersistenceManagerに認証情報を更新を通知する
                    PersistenceManager.ApplyNotifyUserChanged(loginNew);

                    // ここで更新。
                    LoginInfo = loginNew;
                    // Returns the previous login, which is null on the first login.
                    return loginOld;
                }
            }
            finally
            {
                // ロックの外でイベント通知。
                LoginStatusChanged?.Invoke(this, new EventArgs());
            }
        }

        /**
         * ログイン情報等に変化が起こったら通知するイベント。
         */
        public event EventHandler LoginStatusChanged;

        /**
         * このコンテキスト用のCmsインタフェースを作成して返す。
         * 
         * WebView管理とは独立した（軽量）webクライアントを Cms から利用するために作成する。
         */
        public virtual ICmsInterface CreateCmsInterface(Server sv = null)
        {
            // ライブラリ用のCmsInterfaceの具象クラスから、インターフェースを生成。
            lock (this)
            {
                // A null argument falls back to the current Server, read under the same lock that
                // ChangeServer uses.
                return new Cms.Impl.NeoCmsInterfaceImpl(this, sv == null ? Server : sv);
            }
        }

        /**
         * このオブジェクトを生成した日時。
         */
        public readonly DateTime CreatedAt = DateTime.Now;

        public BspfContextDto(IBspfService srv, string name)
        {
            // The counter is read and advanced before the srv check, so a failed construction
            // still uses up a number. For example, the first instance gets 0 and leaves the
            // counter at 1.
            InstanceId = InstanceCount;
            InstanceCount++;

            // Example: with a null name, the third instance created gets the Id "context_2".
            Id = name == null ? $"context_{InstanceId}" : name; // WebViewの内容が分離するように。

            if (srv == null)
            {
                throw new ArgumentException("Parameter srv is required.");
            }

            Service = srv;

            // タグ管理クラスオブジェクト。
            TagManager = new Cms.Impl.SimpleTagManagerImpl(this);
            // タスク管理クラスオブジェクト。
            TaskManager = new Cms.Impl.SimpleTaskManagerImpl(this);
        }

        /** インジケータ表示を要求する。 */
        public async Task ShowLoading(bool loading = true)
        {
            await WebViewManager.ShowLoading(loading);
        }

        /// <summary>
        /// Only the tag, task and WebView managers are disposed, in that order. Each exception is
        /// swallowed so that a failure in one does not stop the others from being released.
        /// </summary>
        public void Dispose()
        {
            // ネストしているので 個別に ignore してやっていかないと、リリースされない。

            var tm = TagManager;
            if (tm != null)
            {
                try
                {
                    tm.Dispose();
                }
                catch
                {
                }
            }
            var skm = TaskManager;
            if (skm != null)
            {
                try
                {
                    skm.Dispose();
                }
                catch
                {
                }
            }

            var wvm = WebViewManager;
            if (wvm != null)
            {
                try
                {
                    wvm.Dispose();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The launch runs on a thread-pool thread and passes UrlOfLaunch to Process as the
        /// FileName. Any exception, including a null appInfo, is caught and turned into false.
        /// </summary>
        public async Task<bool> RunApplication(ApplicationLaunchDto appInfo)
        {
            try
            {
                await Task.Run(() =>
                {
                    var p = new System.Diagnostics.Process
                    {
                        StartInfo = { FileName = appInfo.UrlOfLaunch }
                    };
                    p.Start();
                });
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
