/*
 * Library exception carrying a numeric status code, 500 when none is passed; ToResponseStatusData
 * returns null here and is virtual so subclasses can supply response data.
 */
using System;

namespace Com.Pelvitia.Bspf.Lib
{
    public class BspfException: Exception
    {
        public int StatusCode { get; protected set; }

        public virtual string ToResponseStatusData()
        {
            return null;
        }

        public BspfException(string msg = null, Exception inner = null, int? code = null) : base(msg, inner)
        {
            if (code != null)
            {
                StatusCode = (int)code;

            }
            else
            {
                StatusCode = 500;
            }
        }
    }
}
