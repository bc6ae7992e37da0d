/*
 * Builds requests for the server's "update" function and sends them through request methods
 * reached via this (HttpDownloadAsync, HttpDownloadResume, HttpRequest). Each public method fills
 * a fresh ServerRequestArgument with the same function name and one command constant. It then adds
 * either a key/value dictionary or a request object before handing the argument off. Module list
 * queries ask for UpdateModuleListResponse items, while downloads and result reports set no
 * response data type. The class keeps no fields of its own; the package name comes from
 * this.PackageName. The two delegates give callers of the asynchronous download a completion
 * callback and a progress callback whose canceled flag is passed by reference, so a handler can
 * write to it.
 */
using System;
using System.Collections.Generic;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Com.Pelvitia.Bspf.Mpdlr.Common
{
    /// <summary>
    /// ローカルポータル更新サーバ通信I/F
    /// </summary>
    public class UpdateIF : BzBaseServerIF
    {
        #region 定数
        /// <summary>関数名</summary>
        private const String FUNCTION_NAME = "update";
        /// <summary>コマンド : 更新モジュールリストの取得</summary>
        private const String COMMAND_GET_UPD_MODULE_LIST = "GET_UPD_MODULE_LIST";
        /// <summary>コマンド : モジュールの取得</summary>
        private const String COMMAND_GET_MODULE = "GET_MODULE";
        /// <summary>コマンド : 更新結果登録</summary>
        private const String COMMAND_PUT_UPD_RESULT = "PUT_UPD_RESULT";
        #endregion

        /// <summary>
        /// モジュールのダウンロード要求を送信する
        ///
        /// サーバへのダウンロード要求を行います。
        /// この場合は非同期処理により行われます
        /// ダウンロード完了時に完了通知ハンドラにてレスポンス情報を返します
        /// 
        /// 更新のための通信動作については、サーバIFと以下のやり取りを行う
        /// ・更新対象ファイルのリクエスト
        ///  サーバに対してレスポンスの実行ファイル名を指定してモジュールのダウンロード要求を行う。
        /// ・更新対象ファイルのレスポンス
        ///  更新対象プログラムが返却される(サーバIF仕様の詳細を参照）。ローカルポータルインストールフォルダの実行ファイルに同名でファイル保存する。ダウンロード時に、該当ファイルにはバージョン情報を含めて一時フォルダに保存されます。
        /// ・応答有無
        ///  更新対象ファイルが無い場合、サーバIFから空のレスポンスが返ります。
        /// </summary>
        /// <param name="filePath">更新対象の実行ファイルのパス</param>
        /// <param name="savefileName">保存ファイル名</param>
        /// <param name="completedHandler">ダウンロード完了通知</param>
        /// <param name="progressHandler">ダウンロード中断通知</param>
        /// <returns>True: リクエスト成功、False: リクエスト失敗</returns>
        public bool GetModule(string filePath, string savefileName, DownloadCompletedHandler completedHandler, DownloadProgressHandler progressHandler)
        {
            var requestDic = new Dictionary<string, Object>();
            // The path goes under the "file_path" key exactly as passed, with no check for null or
            // empty values.
            requestDic.Add("file_path", filePath);

            ServerRequestArgument requestArg = new ServerRequestArgument();
            requestArg.FunctionName = FUNCTION_NAME;
            requestArg.CommandName = COMMAND_GET_MODULE;
            requestArg.RequestDic = requestDic;
            // NONE requests no response data class; the body is handled by the download call
            // together with savefileName.
            requestArg.ResponseDataType = ResponseDataType.NONE;

            // The bool only tells whether the request was issued; the BzResponse reaches the
            // caller later through completedHandler.
            return this.HttpDownloadAsync(requestArg, savefileName, completedHandler, progressHandler);
        }

        /// <summary>
        /// モジュールダウンロード
        /// </summary>
        /// <param name="filePath">ダウンロード対象のファイルパス</param>
        /// <param name="savefileName">保存ファイル名</param>
        /// <returns>サーバー通信結果</returns>
        public BzResponse GetModule(string filePath, string savefileName)
        {
            var requestDic = new Dictionary<string, Object>();
            requestDic.Add("file_path", filePath);

            ServerRequestArgument requestArg = new ServerRequestArgument();
            requestArg.FunctionName = FUNCTION_NAME;
            requestArg.CommandName = COMMAND_GET_MODULE;
            requestArg.RequestDic = requestDic;
            // Builds the same GET_MODULE request as the asynchronous overload, field for field.
            requestArg.ResponseDataType = ResponseDataType.NONE;

            // HttpDownloadResume gives the BzResponse back as the return value instead of through
            // a handler, so no callbacks are involved.
            return this.HttpDownloadResume(requestArg, savefileName);
        }

        /// <summary>
        /// ローカルポータル更新用パッケージの発行する更新モジュールリストを取得する。
        /// </summary>
        /// <param name="versionNo">バージョン</param>
        /// <returns>サーバー通信結果</returns>
        public BzResponse GetUpdateModuleList(Int64 versionNo)
        {
            var updateModuleListRequest = new UpdateModuleListRequest();
            // SPECIFIC_VERSION pairs with a version list holding exactly one entry.
            updateModuleListRequest.Type = UpdateModuleListRequest.MODULE_TYPE.SPECIFIC_VERSION;
            // That entry combines versionNo with this.PackageName; for example, versionNo 12
            // yields one VersionInfo(12, PackageName).
            updateModuleListRequest.VersionInfoList.Add(new VersionInfo(versionNo, this.PackageName));

            ServerRequestArgument requestArg = new ServerRequestArgument();
            requestArg.FunctionName = FUNCTION_NAME;
            requestArg.CommandName = COMMAND_GET_UPD_MODULE_LIST;
            // The request travels as an object in RequestData, unlike GET_MODULE and
            // PUT_UPD_RESULT, which use RequestDic.
            requestArg.RequestData = updateModuleListRequest;
            requestArg.ResponseDataType = ResponseDataType.DATA_CLASS_LIST;
            // DATA_CLASS_LIST together with this DataType asks for the response as a list of
            // UpdateModuleListResponse.
            requestArg.DataType = typeof(UpdateModuleListResponse);

            return HttpRequest(requestArg);
        }

        /// <summary>
        /// ローカルポータル更新用パッケージの発行する更新モジュールリストを取得する。
        /// </summary>
        /// <returns>サーバー通信結果</returns>
        public BzResponse GetUpdateModuleListAll()
        {
            var updateModuleListRequest = new UpdateModuleListRequest();
            // ALL_MODULE differs from GetUpdateModuleList only in this type and the version value
            // below.
            updateModuleListRequest.Type = UpdateModuleListRequest.MODULE_TYPE.ALL_MODULE;
            // The VersionInfo still carries the package name, but its version is fixed at 0
            // because this overload takes no version argument.
            updateModuleListRequest.VersionInfoList.Add(new VersionInfo(0, this.PackageName));

            ServerRequestArgument requestArg = new ServerRequestArgument();
            requestArg.FunctionName = FUNCTION_NAME;
            requestArg.CommandName = COMMAND_GET_UPD_MODULE_LIST;
            requestArg.RequestData = updateModuleListRequest;
            requestArg.ResponseDataType = ResponseDataType.DATA_CLASS_LIST;
            requestArg.DataType = typeof(UpdateModuleListResponse);

            return HttpRequest(requestArg);
        }

        /// <summary>
        /// 更新ステータス
        /// </summary>
        public enum UpdateStatus
        {
            /// <summary>適用失敗（容量不足）</summary>
            ERROR_NO_CAPACITY = -1,
            /// <summary>適用失敗（チェックサム不正）</summary>
            ERROR_CHECK_SUM = -2,
            /// <summary>適用失敗（予期せぬエラー）</summary>
            ERROR_UNEXPECTED = -99,
            /// <summary>ダウンロード失敗</summary>
            NOT_DOWNLOAD = 0,
            /// <summary>適用成功</summary>
            SUCCESS = 9,
        }

        /// <summary>
        /// 更新対象プログラムのアップデート結果を登録する。
        /// </summary>
        /// <param name="versionNo">対象プログラムのバージョン</param>
        /// <param name="status">結果ステータス</param>
        /// <param name="message">メッセージ</param>
        /// <returns>サーバー通信結果</returns>
        public BzResponse PutUpdResult(Int64 versionNo, UpdateStatus status, string message)
        {
            var requestDic = new Dictionary<string, Object>();
            requestDic.Add("package_name", this.PackageName);
            requestDic.Add("version_no", versionNo);
            // The enum is cast to int, so its numeric value is sent; for example, ERROR_CHECK_SUM
            // sends -2 and SUCCESS sends 9.
            requestDic.Add("status", (int)status);
            // The message is added as given, so a null message still creates the "message" key.
            requestDic.Add("message", message);

            ServerRequestArgument requestArg = new ServerRequestArgument();
            requestArg.FunctionName = FUNCTION_NAME;
            requestArg.CommandName = COMMAND_PUT_UPD_RESULT;
            requestArg.RequestDic = requestDic;
            requestArg.ResponseDataType = ResponseDataType.NONE;

            // Uses the same HttpRequest path as the list queries, but with NONE, so the BzResponse
            // carries only the communication result.
            return HttpRequest(requestArg);
        }

    }
    /// <summary>
    /// ダウンロード完了イベントハンドラ
    /// </summary>
    /// <param name="response">サーバーレスポンス</param>
    public delegate void DownloadCompletedHandler(BzResponse response);
    /// <summary>
    /// ダウンロード中断ハンドラ
    /// </summary>
    /// <param name="totalSize">サイズ</param>
    /// <param name="currentSize">状態</param>
    /// <param name="canceled">キャンセル要求フラグ</param>
    public delegate void DownloadProgressHandler(Int64 totalSize, Int64 currentSize, ref bool canceled);
}
