using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System;
using System.IO;

namespace Com.Pelvitia.Bspf.Lib
{
    /// <summary>
    /// BSPFの各種設定を取り扱うインターフェス
    /// </summary>
    public interface IBspfSettings : IDisposable
    {
        /// <summary>
        /// ログイン時の「自動ログインを有効にする」のステータス
        /// true:チェック有り、false:チェック無し
        /// </summary>
        bool IsAutoLogin { get; set; }

        /// <summary>
        /// 自動ログイン時のログイン名
        /// </summary>
        string AutoLoginName { get; set; }

        /// <summary>
        /// 自動ログイン時のパスワード
        /// </summary>
        string AutoLoginPassword { get; set; }

        /// <summary>
        /// ﾛｸﾞｲﾝ時の自動ﾛｸﾞｲﾝ設定を初期化する
        /// </summary>
        void ResetAutoLoginSettings();

        /// <summary>
        /// サーバ接続確認の実行間隔（単位：秒）
        /// </summary>
        int IntervalServerConnectionCheckSecond { get; set; }

        /// <summary>
        /// 操作ログの送信間隔（単位：秒）
        /// </summary>
        int IntervalOperationLogSecond { get; set; }

        /// <summary>
        /// コンテンツの更新状態の確認間隔（単位：秒）
        /// </summary>
        int IntervalContentUpdatingCheckSecond { get; set; }

        /// <summary>
        /// HTMLアプリログの送信間隔（単位：秒）
        /// </summary>
        int IntervalHtmlAppLogSecond { get; set; }

        /// <summary>
        /// 自動ダウンロードを抑止するデータ容量（単位：KB）
        /// </summary>
        long SizeAlertDownloadingKB { get; set; }

        /// <summary>
        /// データ容量による自動ダウンロードの抑止機能の有効/無効
        /// </summary>
        bool IsDownloadingSizeRestriction { get; set; }

        /// <summary>
        /// データ通信中の抑止対象ネットワーク
        /// </summary>
        string NetworkTypeAlertDownloading { get; set; }

        /// <summary>
        /// スレート識別情報
        /// </summary>
        string DeviceCode { get; set; }

        /// <summary>
        /// ソフトキーボードの自動表示の設定
        /// </summary>
        bool IsKeyboardAutoDisplay { get; set; }

        /// <summary>
        /// サーバーからのコンテンツ確認/操作ログの送信要求をスキップする確認間隔（単位は秒）
        /// </summary>
        int IntervalSkipSecondsContentCheckFromServer { get; set; }

        /// <summary>
        /// 待機時間強制化設定
        /// </summary>
        int WaitMode { get; set; }

        /// <summary>
        /// アプリケーションログ退避日数
        /// </summary>
        int JNLKeepDays { get; set; }

        /// <summary>
        /// ログレベル（"debug"、"info"、"warn"、"error"）
        /// </summary>
        string LogLevel { get; set; }

        /// <summary>
        /// CMS-APIのバージョン
        /// </summary>
        string VersionCmsApi { get; set; }

        /// <summary>
        /// サーバーの自動更新モジュールのベースのURL
        /// </summary>
        string UrlBaseModuleUpdateServer { get; set; }

        /// <summary>
        /// 自動更新モジュールのダウンロード先ディレクトリのパス
        /// </summary>
        /// <returns></returns>
        DirectoryInfo GetPathOfSelfUpdateModuleDirectory();

        // 99. その他隠し設定

        /// <summary>
        /// 常時自動ログイン
        /// </summary>
        bool IsForceAutoLoginEnabled { get; set; }

        /// <summary>
        /// 設定による自動ログイン「自動ログインを有効にする」
        /// </summary>
        bool IsSettingAutoLoginEnabled { get; set; }

        /// <summary>
        /// JavaScriptのエラーの代わりに警告を表示しない
        /// </summary>
        bool IsSuppressScriptWarnings { get; set; }

        /// <summary>
        /// サーバーの自動更新通信のタイムアウト値（ミリ秒単位）
        /// </summary>
        int UpdateServerTimeoutMillis { get; set; }

        /// <summary>
        /// ローカルでコンテンツ情報やその実体の保管に使っているルートpath(※%userdata%+"\Content\"）
        /// </summary>
        string LocalFilesDirRoot { get; }

        /// <summary>
        /// 主データベースのパスを取得．存在しない場合は，新規作成
        /// </summary>
        /// <returns></returns>
        FileInfo GetPathOfMainDatabase();

        /// <summary>
        /// ログデータベースのパスを取得．存在しない場合は，新規作成
        /// </summary>
        /// <returns></returns>
        FileInfo GetPathOfLoggingDatabase();

        /// <summary>
        /// オフライン共有コンテンツのキャッシュ(zip）を格納する場所を表す
        /// DirectoryInfoを返す。このメソッドを呼び出した時点で存在しな
        /// ければ内部で生成する
        /// </summary>
        /// <returns></returns>
        DirectoryInfo GetPathOfArchiveCache();

        /// <summary>
        /// 一時ファイルの場所を返す。
        /// このメソッドを呼び出した時点で存在しなければ内部で生成する。
        /// </summary>
        /// <returns></returns>
        DirectoryInfo GetPathOfTemporaryDirectory();

        /// <summary>
        /// ユーザIDとサーバのIDから、コンテンツ情報（アーカイブではない）
        /// がダウンロード中の場合に使うフォルダを返す。
        /// 該当するフォルダが無い場合は生成する。
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="serverId"></param>
        /// <returns></returns>
        DirectoryInfo GetPathOfArchiveCacheDownloading(int userId, int serverId);

        /// <summary>
        /// ユーザIDとサーバのIDから、コンテンツ情報（アーカイブではない）
        /// の未保存ﾌｫﾙﾀﾞを返す。
        /// 該当するフォルダが無い場合は生成する。
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="serverId"></param>
        /// <returns></returns>
        DirectoryInfo GetPathOfArchiveCacheForNotSavedContents(int userId, int serverId);

        /// <summary>
        /// ユーザIDとサーバのIDから、コンテンツ情報（アーカイブではない）
        /// のオンライン公開ファイル用フォルダを返す。
        /// 該当するフォルダが無い場合は生成する。
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="serverId"></param>
        /// <returns></returns>
        DirectoryInfo GetPathOfArchiveCacheForOnlineOnlyContents(int userId, int serverId);

        /// <summary>
        /// ユーザIDとサーバのIDから、コンテンツ情報（アーカイブではない）
        /// 保存済みフォルダを返す。
        /// 該当するフォルダが無い場合は生成する。
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="serverId"></param>
        /// <returns></returns>
        DirectoryInfo GetPathOfArchiveCacheSaved(int userId, int serverId);

        /// <summary>
        /// The meaning of the value is defined by the implementation; no format is fixed by this
        /// contract.
        /// </summary>
        string UrlBaseOfServer { get; }

        /// <summary>
        /// This is the port of the local HTTP file-system server; PathUtil identifies its pages by
        /// a host of 127.* or localhost.
        /// </summary>
        int PortOfHttpFilesystem { get; }

        /// <summary>
        /// ユーザTAGの一時保存
        /// </summary>
        string TagSetting { get; set; }

        /// <summary>
        /// オフラインモード
        /// </summary>
        bool IsOffline { get; set; }

        /// <summary>
        /// スレートで共通で使用するファイルを格納するStorageファイルを返す。
        /// </summary>
        FileInfo FileOfCommonLocalStorage { get; }

        /// <summary>
        /// 暗号化されたファイルを格納するパスを、userIDとSeverID、contentのUUIDを使って求める。
        /// Windowsではuserdata/Content/ユーザID/サーバーID/固有ID/local
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        FileInfo GetFileOfEncryptedLocalStorage(Content content);

        /// <summary>
        /// ローカルストレージに保存するfileのキャッシュ格納先パスを取得する
        /// </summary>
        /// <returns></returns>
        DirectoryInfo GetPathOfEncryptedLocalStorageCache();

        /// <summary>
        /// サーバーの共通リソースの格納先ディレクトリを取得する
        /// </summary>
        /// <returns></returns>
        DirectoryInfo GetPathOfServerCommonResourceDirectory(int serverId);

        /// <summary>
        /// The meaning is defined by the implementation; callers use it only as a flag.
        /// </summary>
        bool IsUpperLimit { get; set; }
    }
}
