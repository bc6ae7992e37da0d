using System;
using System.Runtime.Serialization;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin {
	/// <summary>
	/// The response structure for HtmlApp plug-in (the same as <see cref="BasicActionResponse{T_RESULT}"/>).
	/// </summary>
	[DataContract]
	public class HtmlAppActionResponse<T_RESULT> : BasicActionResponse<T_RESULT>
	{
		public HtmlAppActionResponse(IActionArgument arg) : base(arg)
		{
		}

		public HtmlAppActionResponse(IActionArgument arg, Exception e) : base(arg, e)
		{
		}
	}
}
