/*
 * Exception for a failed change to content request-target data, carrying a numeric code like other
 * BspfException types.
 */
using System;
using System.Net;

namespace Com.Pelvitia.Bspf.Lib.Cms {
    /// <summary>
    /// コンテンツ取得要求先情報のデータ変更に伴う処理に失敗したことを表す例外。
    /// </summary>
    public class AssignFailureException : BspfException {
        /// <summary>
        /// With no explicit code, the stored code is 500 + 10 = 510.
        /// </summary>
        public AssignFailureException(string msg = null, Exception cause = null, int? code = null)
            : base(msg, cause, code == null ? ((int)HttpStatusCode.InternalServerError + 10) : (int)code) {}
    }

}   // end class com.pelvitia.bspf.lib.cms.AssignFailureException
