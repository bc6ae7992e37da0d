/*
 * Carries the outcome of one server call. Result starts true and is set to false by SetException,
 * by a non-200 status_code, or by a mapping failure in BzBaseServerIF. The other members hold the
 * HTTP status, the server's status codes, its messages, the mapped ResultData and download
 * information. Helper methods turn these into checks such as connection failure or a 401 reply,
 * and join the messages into one string.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Com.Pelvitia.Bspf.Mpdlr.Common
{
    /// <summary>
    /// サーバからのレスポンス情報
    /// </summary>
    public class BzResponse
    {
        /// <summary>
        /// 区切り文字のデフォルト値 「:」
        /// </summary>
        private const string DELIMETER_DEFAULT = ":";

        /// <summary>
        /// The constructor sets NONE. BzBaseServerIF sets AFTER_RECEIVE when mapping a successful
        /// reply fails.
        /// </summary>
        public enum ClientError
        {
            /// <summary>
            /// エラー無し
            /// </summary>
            NONE,
            /// <summary>
            /// サーバ側の処理は終了し、戻ってきたデータを想定通りにクライアント側で処理できなかった
            /// </summary>
            AFTER_RECEIVE,
            /// <summary>
            /// クライアントのタイムアウト
            /// </summary>
            TIMEOUT,
            /// <summary>
            /// サーバ停止した場合など
            /// </summary>
            CANCELED,
            /// <summary>
            /// OTHER
            /// </summary>
            OTHER,
        };

        /// <summary>
        /// クライアント側で処理が終わったかどうか
        /// true：正常終了
        /// false：クライアント側の致命的なエラー
        /// </summary>
        public Boolean Result
        {
            get;
            set;
        }
        /// <summary>
        /// HTTPステータス
        /// </summary>
        public HttpStatusCode HttpStatusCode
        {
            // SetException sets this only when the WebException status is ProtocolError.
            get;
            set;
        }
        /// <summary>
        /// 処理結果情報
        /// </summary>
        public Int32 StatusCode
        {
            // Filled from status_code by ParseResponseXML. Any value other than 200 also sets
            // Result to false.
            get;
            set;
        }
        /// <summary>
        /// 詳細ステータスコード
        /// </summary>
        public Int32 DetailStatusCode
        {
            get;
            set;
        }
        /// <summary>
        /// 操作結果のメッセージ情報（servletはリストには1件のみ、ポータルは複数件戻る可能性がある）
        /// </summary>
        public List<String> MessageList
        {
            get;
            set;
        }
        /// <summary>
        /// 返却される処理毎のデータ
        /// </summary>
        public Object ResultData
        {
            get;
            set;
        }
        /// <summary>
        /// サーバからのレスポンスは受け取ったが、その後のデータ処理でエラーとなった場合等
        /// </summary>
        public ClientError ClientSideError {
            get;
            set;
        }
        /// <summary>
        /// Web例外のステータス
        /// </summary>
        public WebExceptionStatus? WebErrorStatus {
            get;
            set;
        }
        /// <summary>
        /// サーバ日時
        /// </summary>
        public DateTime? ServerDateTime
        {
            get;
            set;
        }
        /// <summary>
        /// ダウンロードサイズ
        /// </summary>
        public Int64 DownloadFileSize { get; set; }

        /// <summary>
        /// ダウンロード完了しているか
        /// </summary>
        public Boolean Downloaded { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BzResponse()
        {
            // Success is the default, and it holds until a failure clears it. MessageList starts
            // empty, so Add and Count can be used right away.
            Result = true;
            MessageList = new List<String>();
            ClientSideError = ClientError.NONE;
        }

        /// <summary>
        /// Result がtrueかどうか
        /// trueならtrue;falseならfalseを返す
        /// </summary>
        /// <returns></returns>
        public Boolean IsSuccess()
        {
            return Result;
        }

        /// <summary>
        /// Result がfalseかどうか
        /// falseならtrue;trueならfalseを返す
        /// </summary>
        /// <returns></returns>
        public Boolean IsError()
        {
            return !Result;
        }

        /// <summary>
        /// ResultDataがあるか
        /// </summary>
        /// <returns></returns>
        public Boolean HasData()
        {
            return (this.ResultData != null);
        }

        /// <summary>
        /// メッセージリストを文字列に変換する
        /// </summary>
        /// <returns></returns>
        public String GetMessage(String delimiter)
        {
            // Joins the messages with the given separator. For example, "a" and "b" with ":" give
            // "a:b", and an empty list gives an empty string.
            if (this.MessageList.Count == 0)
            {
                return String.Empty;
            }

            return string.Join(delimiter, this.MessageList.ToArray());
        }

        /// <summary>
        /// メッセージリストを文字列に変換する
        /// デフォルト区切り文字「:」
        /// </summary>
        /// <returns></returns>
        public String GetMessages()
        {
            return GetMessage(DELIMETER_DEFAULT);
        }

        /// <summary>
        /// resultフラグをfalseに設定し、エラー例外を記録する
        /// </summary>
        /// <param name="exception"></param>
        public void SetException(Exception exception)
        {
            if (exception is WebException)
            {
                WebException webEx = (WebException)exception;
                // The HTTP status is taken only when a response came back and the status is
                // ProtocolError. Without a response, only WebErrorStatus is recorded.
                if (webEx.Response != null)
                {
                    HttpWebResponse webRes = (HttpWebResponse)webEx.Response;
                    this.WebErrorStatus  =  webEx.Status;
                    if (this.WebErrorStatus == WebExceptionStatus.ProtocolError)
                    {
                        this.HttpStatusCode = webRes.StatusCode;
                    }
                    Logger.Error("WebException:{0} WebExceptionStatus:{1} StatusCode:{2}", webEx.Message, webEx.Status, webRes.StatusCode);
                }
                else
                {
                    this.WebErrorStatus = webEx.Status;
                    Logger.Error("WebException:{0} WebExceptionStatus:{1}", webEx.Message, webEx.Status);
                }
            }
            else
            {
                Logger.Error("Exception:{0}", exception.Message);
            }
            // Result is cleared for every exception, whether it is a WebException or not.
            this.Result = false;
        }

        /// <summary>
        /// サーバに接続できなかったかどうか
        /// </summary>
        /// <returns></returns>
        public Boolean IsConnectFailure()
        {
            // WebErrorStatus stays null when no WebException has been recorded, and that case
            // reports false.
            if (this.WebErrorStatus != null)
            {
                return (this.WebErrorStatus == WebExceptionStatus.ConnectFailure);
            }
            return false;
        }

        /// <summary>
        /// 認証エラーが起こったかどうか
        /// </summary>
        /// <returns></returns>
        public Boolean IsUnauthorizedError()
        {
            // HttpStatusCode defaults to 0 when nothing has set it, so this is true only after a
            // 401 status has been stored.
            return (HttpStatusCode==HttpStatusCode.Unauthorized);
        }
    }
}
