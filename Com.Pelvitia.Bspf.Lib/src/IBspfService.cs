using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Service.Daemon;
using Com.Pelvitia.Bspf.Lib.Service.Http;
using System;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib
{
    /// <summary>
    /// This is the application-wide service that owns contexts, the local web server and the
    /// background daemons that send logs and fetch content.
    /// </summary>
    public interface IBspfService : IDisposable
    {
        #region eventsource

        /// <summary>
        /// システムメッセージが送信されてきた際に発行される
        /// </summary>
        event EventHandler<BspfMessageArgs> OnBspfMessage;

        #endregion eventsource

        #region properties

        /// <summary>
        /// ローカルのHttpWebサーバ機能へのアクセスを提供する
        /// </summary>
        HttpFileSystemWebServer WebServer { get; }

        /// <summary>
        /// 各種設定値管理
        /// </summary>
        IBspfSettings Setting { get; }

        /// <summary>
        /// オフラインモード?
        /// </summary>
        bool IsOffline { get; }

        /// <summary>
        /// CookieManager
        /// </summary>
        BspfCookieManager CookieManager { get; }

        /// <summary>
        /// コンテキストマネージャのインスタンス
        /// </summary>
        IContextManager ContextManager { get; }

        /// <summary>
        /// コンテンツのステータスを更新するDaemonを扱う
        /// </summary>
        ContentStatusUpdateDaemon ContentStatusUpdateDaemon { get; }

        /// <summary>
        /// コンテンツのダウンロード処理を行うDaemonのインスタンス
        /// </summary>
        ContentDownloadDaemon ContentDownloadDaemon { get; }

        /// <summary>
        /// HTMLアプリのログの送信をコントロールする
        /// </summary>
        HtmlAppLogSendingDaemon HtmlAppLogSendingDaemon { get; }

        /// <summary>
        /// 操作ログの送信をコントロールする。
        /// </summary>
        OperationLogSendingDaemon OperationLogSendingDaemon { get; }

        #endregion properties

        #region public methods

        /// <summary>
        /// サーバに接続可能かどうかを確認する
        /// </summary>
        /// <param name="apikeyCheck">trueなら有効なApiKeyであるかどうかを確認する</param>
        Task<bool> UpdateConnectability(bool apikeyCheck = true);

        /// <summary>
        /// システムからのメッセージを伝送する。
        /// </summary>
        /// <param name="arg"></param>
        void SendBspfMessage(BspfMessageArgs arg);

        /// <summary>
        /// 渡されたcontextを複製したりして、新規のIBspfContextを作る
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        IBspfContext CreateContext(IBspfContext src = null, string title = null);

        /// <summary>
        /// 管理する全Contextの除去
        /// </summary>
        void RequestRemoveContextAll();

        /// <summary>
        /// 管理するContextの中から、指定した名称のものを選択
        /// </summary>
        /// <param name="contextName"></param>
        void RequestContextSelected(string contextName);

        /// <summary>
        /// サーバーが変更された旨を伝える。
        /// </summary>
        /// <param name="sv"></param>
        /// <param name="context"></param>
        /// <param name="createAndBroadcast"></param>
        void RequestServerChanged(Server sv, IBspfContext context = null, bool createAndBroadcast = true);

        #endregion public methods
    }
}
