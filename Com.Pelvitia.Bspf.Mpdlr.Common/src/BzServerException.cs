using System;

namespace Com.Pelvitia.Bspf.Mpdlr.Common
{
    /// <summary>
    /// サーバから想定外のレスポンスが返却された場合にスローする例外
    /// </summary>
    public class BzServerException: ApplicationException
    {

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="message"></param>
        public BzServerException(string message) : base(message)
        {

        }
    }
}
