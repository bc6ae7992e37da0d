using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

namespace Com.Pelvitia.Bspf.Lib.Cms
{
    /// <summary>
    /// 補助ストレージ用データベースアクセスクラスに共通のインターフェースです
    /// </summary>
    public interface IPersistenceManager
    {
        /// <summary>
        /// Main database access helper, alongside the logging and storage helpers below.
        /// </summary>
        BspfSqliteOpenHelper SqlHelper { get; }

        /// <summary>
        /// 補助ストレージ用データベースアクセスクラスを返します
        /// </summary>
        LoggingSqliteOpenHelper LoggingSqlHelper { get; }

        /// <summary>
        /// ストレージ管理データベースアクセスクラスを返します
        /// </summary>
        StorageSqliteOpenHelper StorageSqlHelper { get; }
        /// <summary>
        /// ユーザ情報管理を行うためのインターフェースを返します
        /// </summary>
        IUserCacheManager UserCacheManager { get; }

        /// <summary>
        /// コンテンツ管理を行うためのインターフェースを返します
        /// </summary>
        IContentCacheManager ContentCacheManager { get; }

        /// <summary>
        /// クラウド情報管理を行うためのインターフェースを返します
        /// </summary>
        IServerCacheManager ServerCacheManager { get; }

        /// <summary>
        /// コンテンツ配布管理を行うためのインターフェースを返します
        /// </summary>
        IContentAssignManager ContentAssignManager { get; }

        /// <summary>
        /// 汎用ダウンロードステート管理を行うためのインターフェースを返します
        /// </summary>
        IDownloadStateManager DownloadStateManager { get; }

        /// <summary>
        /// コンテンツ一括ダウンロードステート管理を行うためのインターフェースを返します
        /// </summary>
        IRealtimeDownloadStateManager RealtimeDownloadStateManager { get; }

        /// <summary>
        /// 一括ダウンロード管理を行うためのインターフェースを返します
        /// </summary>
        IBatchDownloadManager BatchDownloadManager { get; }

        /// <summary>
        /// ネイティブメソッドを実装したJavaScriptアプリ管理用
        /// </summary>
        IHtmlAppLogManager HtmlAppLogManager { get; }

        /// <summary>
        /// 操作ログ管理用
        /// </summary>
        IOperationLogManager OperationLogManager { get; }

        /// <summary>
        /// 補助DBのアクセスクラスを解放します
        /// </summary>
        void CleanupOnApplicationRestart();

        /// <summary>
        /// Passes the newly signed-in user to the persistence layer so that per-user state follows
        /// the change.
        /// </summary>
        void ApplyNotifyUserChanged(LoginUserDto userNew);
    }
}
