using System.Net;

namespace Com.Velvitia.Lib.Common.Exceptions
{
    /// <summary>
    /// Web I/O 関連の例外
    /// </summary>
    public class WebIOException : System.Exception
    {
        /// <summary>
        /// レスポンスのステータス説明を返す
        /// </summary>
        public string StatusDescription { get; protected set; }

        /// <summary>
        /// レスポンスのステータスコードを返す
        /// </summary>
        public System.Net.HttpStatusCode StatusCode { get; protected set; }


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="res">レスポンス</param>
        public WebIOException(WebResponse res)
        {
            // Only HTTP responses carry a status; for a null or non-HTTP response both properties
            // keep their defaults (null description, status code 0).
            HttpWebResponse resHttp = res as HttpWebResponse;
            if (resHttp == null) return;
            StatusDescription = resHttp.StatusDescription;
            StatusCode = resHttp.StatusCode;
        }
    }
}
