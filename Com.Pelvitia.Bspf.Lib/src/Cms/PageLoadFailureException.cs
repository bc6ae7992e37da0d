using System;

using log4net;
using Com.Pelvitia.Bspf.Lib.Cordova.Plugin;

namespace Com.Pelvitia.Bspf.Lib.Cms
{
	/// <summary>
	/// This exception is for web page loading process.
	/// </summary>
	public class PageLoadFailureException : BspfException
	{
		/// <summary>
		/// The cast maps the integer code one-to-one onto the enum, so a code with no named member
		/// still passes through as its raw number.
		/// </summary>
		public ActionResponseStatusCode StatusCodeAsResponse => (ActionResponseStatusCode) StatusCode;

		public bool IsOfflineAvailable { get; set; }

		public PageLoadFailureException(string msg = null, Exception cause = null, int? code = null) : base(msg, cause, code)
		{
		}
	}
}
