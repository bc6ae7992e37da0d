/*
 * Defines the status codes that action processors report, the processor contract and a registry of
 * processors. Codes from 102 to 510 reuse HTTP-style three-digit numbers, while 0, -1 and -99 form
 * a separate set for HTML apps. A processor exposes a name, a synchronous Execute and an
 * asynchronous ExecuteAsync, both taking a callback ID and an argument string, plus an IsAsync
 * flag and cancellation through Cancel and IsCancelled. IActionProcessorManager adds and removes
 * processors and can cancel them all.
 */
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin
{
    public enum ActionResponseStatusCode
    {
        /// <summary>処理中(中断可能)。</summary>
        STATUS_CODE_PROCESSING = 102,

        /// <summary>正常終了。</summary>
        STATUS_CODE_OK = 200,

        /// <summary>移動中。</summary>
        STATUS_CODE_MOVE = 300,

        /// <summary>パタメータが誤ってる。</summary>
        STATUS_CODE_FAILED_INVALID_PARAMS = 400,

        /// <summary>認証失敗。</summary>
        STATUS_CODE_FAILED_AUTH = 401,

        /// <summary>アクセス拒否。</summary>
        STATUS_CODE_FAILED_FORBIDDEN = 403,

        /// <summary>ファイルが見つからない。</summary>
        STATUS_CODE_FAILED_NOT_FOUND = 404,

        /// <summary>事前条件失敗。</summary>
        STATUS_CODE_FAILED_PRECONDITION_FAILED = 412,

        /// <summary>サポートしていないメディアタイプ。</summary>
        STATUS_CODE_FAILED_UNSUPPORTED_MEDIA_TYPE = 415,

        /// <summary>
        /// Value 422, the HTTP number for an unprocessable entity.
        /// </summary>
        UNPROCESSABLE_ENTITY = 422,

        /// <summary>リクエスト回数超過。</summary>
        STATUS_CODE_TOO_MANY_REQUESTS = 429,

        /// <summary>処理を中断した。</summary>
        STAUTS_CODE_FAILED_CANCELLED = 451,

        /// <summary>サーバーエラー。</summary>
        STATUS_CODE_FAILED_SERVER_ERROR = 500,

        /// <summary>ゲートウェイエラー。</summary>
        STATUS_CODE_FAILED_BAD_GATEWAY = 502,

        /// <summary>サービスが提供されていない。</summary>
        STATUS_CODE_FAILED_NOT_SUPPORTED = 505,

        /// <summary>記憶域不足。</summary>
        STATUS_CODE_FAILED_INSUFFICIENT_STORAGE = 507,

        /// <summary>
        /// Value 510, the HTTP number for Not Extended.
        /// </summary>
        STATUS_CODE_FAILED_NOT_EXTENDED=510,

        /// <summary>
        /// The HTML-app codes put success at 0 and errors below it, so none of them collides with
        /// an HTTP-style value.
        /// </summary>
        STATUS_CODE_HTMLAPP_OK = 0,
        STATUS_CODE_HTMLAPP_PARAM_ERROR = -1,
        STATUS_CODE_HTMLAPP_ERROR = -99,   
    }

    /// <summary>
    /// プラグインから実行される処理を実装するためのインターフェースです。
    /// </summary>
    /// <remarks>
    /// プラグインは呼出元から同期的に処理を同期的に呼び出します。
    /// このインターフェースを実装したクラスは呼出された際に指定された処理を実行し、
    /// 結果をIOActionResponseオブジェクトにセットして終了します。
    /// まだ、実行が終了しない場合は本クラスの処理をasync/awaitを使用して非同期に実行して構いません。
    /// この際、処理が終了しIOActionResponseがセットできた際はAction.Responseをセットしてください。
    /// その場合、プラグインはポーリングを行い、結果が到着次第、呼出元へ結果を返却します。
    /// </remarks>
    public interface IActionProcessor
    {
        /// <summary>
        /// このIOActionProcessorの名称を取得します。
        /// </summary>
        string Name
        {
            get;
        }

        /// <summary>
        /// ユーザ操作を、データ取得等を行って応答します。
        /// </summary>
        /// <returns>処理の結果を収めたIOActionResponseを返します。</returns>
        /// <param name="args">呼びだし元で操作引数として指定したオブジェクト(JSONオブジェクトを配列した文字列になっています)。</param>
        IActionResponse Execute( string callbackId, string args);

        /// <summary>
        /// Same parameters as Execute, but the response arrives wrapped in a Task.
        /// </summary>
        Task<IActionResponse> ExecuteAsync(string callbackId, string args);        

        bool IsAsync
        {
            get;
        }

        bool IsCancelled
        {
            get;
        }

        void Cancel();
    }

    /// <summary>
    /// Keeps processors through Register and Unregister and can cancel all of them in one call.
    /// </summary>
    public interface IActionProcessorManager
    {
        void CancelAll();


        void Register(IActionProcessor p);

        void Unregister(IActionProcessor p);
    }
}
