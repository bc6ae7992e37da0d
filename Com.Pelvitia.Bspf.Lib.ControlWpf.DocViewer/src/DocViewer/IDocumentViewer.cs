using System;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf.DocViewer
{
    /// <summary>
    /// 文書表示コントロール。（PDF、WORD、EXCEL、etc.)
    /// </summary>
    public interface IDocumentViewer
    {
        /// <summary>
        /// ドキュメントのロードが完了した際に挙げられるイベント
        /// </summary>
        event EventHandler DocumentLoaded;

        /// <summary>
        /// ページが切り替わったら発生するイベント
        /// </summary>
        event EventHandler<ViewerPageChangedEventArgs> PageChanged;

        /// <summary>
        /// ドキュメントが閉じられたら発生するイベント
        /// </summary>
        event EventHandler DocumentClosed;

        /// <summary>
        /// ドキュメントがパスワード保護されていたら挙げられるイベント
        /// </summary>
        event EventHandler PasswordProtectedEvent;

        /// <summary>
        /// ビュア内容を変更したら発生するイベント
        /// </summary>
        event EventHandler<ViewerEventArgs> ViewerEvent;

        /// <summary>
        /// ビュアーを初期化する。
        /// </summary>
        /// <param name="heapSize">mupdfのメモリ上限</param>
        /// <param name="width">mupdf用に指定する仮のサイズ（対象はドキュメントによって機能しないので、非表示に指定してもかまわない）</param>
        /// <param name="height">mupdf用に指定する仮のサイズ（対象はドキュメントによって機能しないので、非表示に指定してもかまわない）</param>
        void Initialize(int heapSize, int width, int height);

        /// <summary>
        /// ドキュメントをオープンし表示できる状態にする。（描画は呼出者にある）
        /// </summary>
        Task<bool> OpenDocumentAsync();

        /// <summary>
        /// 終了処理する。パスワード再取得もここで。
        /// </summary>
        void CleanUp();

        /// <summary>
        /// ファイルをセットする。
        /// </summary>
        /// <param name="data">データのByte配列</param>
        /// <param name="fileName">ファイル名</param>
        /// <returns>セットに成功したかどうか</returns>
        bool SetDocumentFile(byte[] data, string fileName);

        /// <summary>
        /// パスワードをセットする。
        /// </summary>
        /// <param name="password">パスワード</param>
        /// <returns>セットに成功したかどうか</returns>
        bool SetDocumentPassword(string password);

        /// <summary>
        /// デフォルトではないフォント（CMAP，日本ASIC等）を使用時、保存パスをセットする。
        /// </summary>
        /// <param name="path">フォントがセーブされたパス</param>
        /// <returns>成否</returns>
        bool InitFontPath(string path);

        /// <summary>
        /// 次のページに移動する。
        /// </summary>
        /// <returns>リクエストしたかどうか（最終ページにいて「Next」がしたらFalse）</returns>
        Task<bool> NextPageAsync();

        /// <summary>
        /// 前のページに移動する。
        /// </summary>
        /// <returns>リクエストしたかどうか（最初ページにいて「Prev」がしたらFalse）</returns>
        Task<bool> PrevPageAsync();

        /// <summary>
        /// 現在のページ番号を取得する。
        /// </summary>
        /// <returns>現在の画面にあるページ番号</returns>
        int GetCurrentPage();

        /// <summary>
        /// 指定したページに移動する。
        /// </summary>
        /// <param name="page">移動対象のページ番号</param>
        /// <returns>リクエストしたかどうか（指定したページが存在しないとFalse）</returns>
        Task<bool> MovePageAsync(int page);

        /// <summary>
        /// 全ページ数を取得する。
        /// </summary>
        /// <returns>当ビュアで表示している文書の全ページ数</returns>
        int GetTotalPage();

        /// <summary>
        /// 文書の倍率を指定した値に変更する。
        /// </summary>
        /// <param name="zoomParcent">変更する倍率（大きさ ％）</param>
        /// <returns></returns>
        Task<bool> ChangeZoomParcentAsync(int zoomParcent);

        /// <summary>
        /// 文書の倍率を取得する。
        /// </summary>
        /// <returns>当ビュアで表示している文書の倍率（大きさ ％）</returns>
        int GetZoomParcent();

        /// <summary>
        /// 文書の拡大率を、表示領域にピッタリ合うように変更する。
        /// </summary>
        Task<bool> FitPageAsync();

        /// <summary>
        /// 文書の大きさを、表示領域の縦幅にピッタリ合うように変更する。
        /// </summary>
        Task<bool> FitHeightAsync();

        /// <summary>
        /// 文書の大きさを、表示領域の横幅にピッタリ合うように変更する。
        /// </summary>
        Task<bool> FitWidthAsync();

        /// <summary>
        /// 表示領域を変更する。
        /// </summary>
        /// <param name="width">表示領域の横幅</param>
        /// <param name="height">表示領域の縦幅</param>
        Task<bool> ChangeScreenSizeAsync(int width, int height);

        /// <summary>
        /// 表示領域の縦幅を取得する。
        /// </summary>
        /// <returns>表示領域の縦幅</returns>
        int GetHeight();

        /// <summary>
        /// 表示領域の横幅を取得する。
        /// </summary>
        /// <returns>表示領域の横幅</returns>
        int GetWidth();

        /// <summary>
        /// 文書の内容を画像データにして、呼出領域へかえす。
        /// </summary>
        /// <param name="imageData">画像データのbytes配列</param>
        void UpdateScreenFromByte(byte[] imageData);

        /// <summary>
        /// パスワード保護にかかわった時の処理
        /// </summary>
        void NotifyPasswordProtected();

        /// <summary>
        /// 位置移動、描画等各種ことには未完成途中あるか
        /// </summary>
        /// <returns>更新中であればTrue</returns>
        bool IsUpdating();

        /// <summary>
        /// ビュアーを初期化する。
        /// </summary>
        /// <param name="config">初期化対象</param>
        void SetViewerConfig(ViewerConfig config);

        /// <summary>
        /// 現在のビュアー設定状態を取得する。
        /// </summary>
        /// <returns>ビュアー設定状態</returns>
        ViewerConfig GetViewerConfig();

        /// <summary>
        /// Command entry points called by the control bar; they return nothing, so progress is read
        /// through IsUpdating and page results arrive through PageChanged.
        /// </summary>
        void ClickCloseBtn();
        void ClickNextPageBtn();
        void ClickPrevPageBtn();
        /// <summary>
        /// Takes a one-based page number; the control bar adds 1 to the zero-based slider value.
        /// </summary>
        void SlidePage(int p);
        void ClickZoomInBtn();
        void ClickZoomOutBtn();
        void ClickFitPageBtn();
        void ClickFitHeightBtn();
        void ClickFitWidthBtn();
    }
}
