using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Cordova.Plugin;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib
{
    /// <summary>
    /// This is a per-tab unit holding the login, server and managers; PathUtil.FindSameContentTabs
    /// treats each context as one tab.
    /// </summary>
    public interface IBspfContext : IDisposable
    {
        /// <summary>
        /// BSPFServiceインスタンスを取得。不変
        /// </summary>
        IBspfService Service { get; }

        /// <summary>
        /// システム内で一意なID。不変
        /// </summary>
        string Id { get; }

        /// <summary>
        /// 表示上のタイトル
        /// </summary>
        string Title { get; }

        /// <summary>
        /// オフラインモードかどうか。
        /// </summary>
        bool IsOffline { get; }

        /// <summary>
        /// IsOfflineの反対値
        /// </summary>
        bool IsOnline { get; }

        /// <summary>
        /// 疎通確認の再取得。async
        /// </summary>
        /// <returns></returns>
        Task<bool> UpdateConnectability();

        /// <summary>
        /// WebViewを管理するマネージャーインスタンス。不変
        /// </summary>
        IWebViewManager WebViewManager { get; }

        /// <summary>
        /// 永続化モジュールを管理するマネージャーインスタンス。不変
        /// </summary>
        IPersistenceManager PersistenceManager { get; }

        /// <summary>
        /// コンテンツ（zipail)の管理を担うマネージャーインスタンス。不変
        /// </summary>
        IContentFileSystemManager ContentFileSystemManager { get; }

        /// <summary>
        /// 各種設定
        /// </summary>
        IBspfSettings Settings { get; }

        /// <summary>
        /// TAGマネージャを取得する。
        /// </summary>
        ITagManager TagManager { get; }

        /// <summary>
        /// タスクマネージャを取得する。
        /// </summary>
        ITaskManager TaskManager { get; }

        /// <summary>
        /// IActionProcessorManagerを取得する。不変。オフライン状態ではnull
        /// </summary>
        IActionProcessorManager ActionProcessorManager { get; }

        /// <summary>
        /// このコンテキストでカレントなURL
        /// </summary>
        Uri Url { get; }

        /// <summary>
        /// 接続先となるServer
        /// </summary>
        Server Server { get; }

        /// <summary>
        /// サーバを指定して、Contextを再作成する。
        /// （必要な情報はServerから解決）
        /// </summary>
        /// <param name="sv"></param>
        /// <returns></returns>
        Server ChangeServer(Server sv);

        /// <summary>
        /// このコンテキストにおける、ログイン情報
        /// </summary>
        LoginUserDto LoginInfo { get; }

        /// <summary>
        /// ログイン情報を切り替えて、
        /// </summary>
        /// <returns></returns>
        LoginUserDto ChangeLoginInfo(LoginUserDto loginNew);

        /// <summary>
        /// ログイン情報の変化を伝える
        /// </summary>
        event EventHandler LoginStatusChanged;

        /// <summary>
        /// CmsInterfaceの新規インスタンスを作る
        /// </summary>
        /// <param name="sv"></param>
        /// <returns></returns>
        ICmsInterface CreateCmsInterface(Server sv = null);

        /// <summary>
        /// アプリケーション起動を行う.
        /// </summary>
        Task<bool> RunApplication(ApplicationLaunchDto appInfo);

        /// <summary>
        /// ローディングページの表示・非表示 async
        /// </summary>
        /// <returns></returns>
        Task ShowLoading(bool loading = true);
    }
}
