using Com.Pelvitia.Bspf.Lib.Cms.Dto;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity.Log;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib.Cms
{
    /// <summary>
    /// サーバーとの通信を抽象化したメソッド集。内部では非同期で実行される
    /// </summary>
    public interface ICmsInterface : IDisposable
    {
        /// <summary>
        /// 通信のタイムアウトにかける時間
        /// </summary>
        TimeSpan Timeout { get; set; }

        /// <summary>
        /// 一時パスワード(=AccessToken)。
        /// サーバーからコンテンツを取得するために使用している。
        /// ログインした後にニュースフラッシュなどから開くページに付加される
        /// </summary>
        string AccessToken { get; set; }

        /// <summary>
        /// フォルダ一覧ページのURLを取得する
        /// </summary>
        /// <param name="auth"></param>
        /// <param name="contentId"></param>
        /// <returns></returns>
        string GetFolderViewUrl(LoginUserDto auth, string contentId);

        /// <summary>
        /// コンテンツ詳細ページのURLを取得する
        /// </summary>
        /// <param name="auth"></param>
        /// <param name="contentId"></param>
        /// <returns></returns>
        string GetContentDetailUrl(LoginUserDto auth, string contentId);

        /// <summary>
        /// サーバーの情報を取得する。
        /// サーバー疎通確認用なので、戻り値はサーバー情報だが登録はしない。
        /// </summary>
        /// <returns></returns>
        Task<Server> CheckServer();

        /// <summary>
        /// サーバーにログアウトを問い合わせて結果を返す
        /// </summary>
        /// <param name="logoutInfo"></param>
        /// <returns></returns>
        Task<LogoutInfoDto> RequestLogout(LogoutInfoDto logoutInfo);

        /// <summary>
        /// サーバーからアプリケーション初期化情報を取得する
        /// </summary>
        /// <returns>アプリケーション初期化情報</returns>
        Task<SettingDto> GetSettings();

        /// <summary>
        /// サーバーへ指定したセッションIDのセッション作成を要求する
        /// </summary>
        /// <param name="sessionId">セッションID</param>
        /// <returns>サーバーへ認可情報の取得要求を行い、結果を返す</returns>
        Task<SessionDto> CreateSession(string sessionId);

        /// <summary>
        /// コンテンツをサーバからダウンロードして一時的なフォルダに保存する。
        /// ファイルが圧縮されている場合は展開した状態で保存する。
        /// ダウンロードされた一時ファイル情報を返す(展開先フォルダの場所をFileInfoで返す)
        /// </summary>
        /// <param name="auth">ダウンロードのトリガーとなるアクションを操作(表示)したユーザの認可情報リスト</param>
        /// <param name="uuid">content UUID</param>
        /// <param name="etag">ETag</param>
        /// <returns>ダウンロードされた一時ファイル情報(展開先フォルダの場所をFileInfoで返す)</returns>
        Task<FileInfo> DownloadContent(LoginUserDto auth, string uuid, string etag = null);

        /// <summary>
        /// コンテンツをサーバからダウンロードして一時的なフォルダに保存する。
        /// ファイルが圧縮されている場合は展開した状態で保存する。
        /// ダウンロードされた一時ファイル情報を返す(展開先フォルダの場所をFileInfoで返す)
        /// </summary>
        /// <param name="arg">ContentDownloadingArgument</param>
        /// <returns>ダウンロードされた一時ファイル情報を返す(展開先フォルダの場所をFileInfoで返す)と，ステータスコード("200"：正常終了，"304"：更新なし)</returns>
        Task<ContentDownloadingResult> DownloadContent(ContentDownloadingArgument arg);

        /// <summary>
        /// 指定したコンテンツのうち,新着(最後に更新されてからnDay日間)のコンテンツ一覧を取得する
        /// </summary>
        /// <param name="contents">更新確認対象のコンテンツリスト．null時はローカルに登録済みのコンテンツリスト</param>
        /// <returns>新着コンテンツのリスト</returns>
        Task<IList<Content>> GetNewArrivals(params Content[] contents);

        /// <summary>
        /// サーバーからダウンロードの対象となるゼロワークコンテンツ件数、ゼロワークコンテンツサイズ、ワンタップコンテンツ件数、ワンタップコンテンツサイズを取得する
        /// </summary>
        /// <param name="request">ユーザ識別ID、サーバ識別ID、レンタル割当済みサーバの場合にtrue</param>
        /// <returns>CountOfItemsDto型のクラス</returns>
        Task<CountOfItemsDto> GetCountOfItemsDto(CountOfItemsRequest request);

        /// <summary>
        /// 共通リソースをダウンロードしてくる
        /// </summary>
        /// <param name="auth">使用ユーザ</param>
        /// <param name="etag"></param>
        /// <returns>ダウンロードされた結果をFileInfoで返す。</returns>
        Task<FileInfo> DownloadCommonMaterials(LoginUserDto auth, string etag = null);

        /// <summary>
        /// 新着情報リストを取得する
        /// </summary>
        /// <param name="auth">使用ユーザ</param>
        /// <param name="etag"></param>
        /// <returns>ダウンロードされた結果をFileInfoで返す。</returns>
        Task<FileInfo> DownloadNewArrivalList(LoginUserDto auth, string etag = null);

        /// <summary>
        /// サーバーにHTMLアプリログをアップロードする
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        Task UploadHtmlAppLog(IEnumerable<HtmlAppLog> list);

        /// <summary>
        /// サーバーに操作ログをアップロードする
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        Task UploadOperationAppLog(IEnumerable<OperationLog> list);

        /// <summary>
        /// サーバーにアプリケーションログをアップロードする
        /// </summary>
        /// <param name="log">ログファイルの内容</param>
        /// <returns></returns>
        Task UploadApplicationLog(byte[] log);

        /// <summary>
        /// サーバーからメッセージJSONを取得する
        /// </summary>
        /// <param name="auth"></param>
        /// <param name="etag"></param>
        /// <returns></returns>
        Task<string> GetMessageJson(LoginUserDto auth, string etag = null);

        /// <summary>
        /// サーバーからコンテンツAPIを使用してコンテンツ情報を取得する
        /// </summary>
        /// <param name="auth"></param>
        /// <param name="contentIdCode"></param>
        /// <param name="folderIdCode"></param>
        /// <param name="categoryIdCode"></param>
        /// <returns></returns>
        Task<ContentApiListContentsResultDto> GetContents(LoginUserDto auth, string contentIdCode, string folderIdCode, string categoryIdCode);
    }
}
