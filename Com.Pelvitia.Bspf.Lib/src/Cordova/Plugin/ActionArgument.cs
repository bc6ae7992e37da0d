/*
 * Response body a plug-in returns to JavaScript, serialized as eventId, result and status, with
 * the status code mapped from an exception when one is given and a failure flag derived from that
 * code.
 */
using System;

using System.Runtime.Serialization;
using log4net;

using Com.Pelvitia.Bspf.Lib.Util;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin {
	[DataContract]
	public class BasicActionResponse<T_RESULT> : IActionResponse
	{
		[DataMember(Name = "eventId")]
		public string EventId { get; set; }

		[DataMember(Name = "result")]
		public T_RESULT Result { get; set; }

		[DataMember(Name = "status")]
		public ActionResponseStatus Status { get; set; }

		/// <summary>
		/// Only the event id is set here; Status stays null.
		/// </summary>
		public BasicActionResponse(string eid)
		{
			EventId = eid;
		}

		public BasicActionResponse(IActionArgument arg) : this(arg, null)
		{
		}

		/// <summary>
		/// The event id is copied when the argument is present. With no exception the status is the
		/// default OK one; a BspfWebException supplies its own StatusCode, HttpRequestException or
		/// WebException map to bad gateway, anything else to server error, each with the
		/// exception's message.
		/// </summary>
		public BasicActionResponse(IActionArgument arg, Exception e)
		{
			if (arg != null)
			{
				EventId = arg.EventId;
			}

			if (e == null)
			{
				Status = new ActionResponseStatus();
			}
			else
			{
				BspfWebException be = e as BspfWebException;

				if (be == null)
				{
					// unknown exception
					ActionResponseStatusCode retCode = (e is System.Net.Http.HttpRequestException || e is System.Net.WebException) ? ActionResponseStatusCode.STATUS_CODE_FAILED_BAD_GATEWAY
						: ActionResponseStatusCode.STATUS_CODE_FAILED_SERVER_ERROR;

					Status = new ActionResponseStatus()
					{
						Code = retCode, Message = e.Message
					};
				}
				else
				{
					// exception created by this plug-in
					Status = new ActionResponseStatus()
					{
						Code = (ActionResponseStatusCode) be.StatusCode, Message = e.Message
					};
				}
			}
		}
	}

	/// <summary>
	/// The response structure for plug-in. It's composed of a status code and error messages.
	/// </summary>
	[DataContract]
	public class ActionResponseStatus {
		[DataMember(Name = "code")]
		public ActionResponseStatusCode Code { get; set; }

		[DataMember(Name = "message")]
		public string Message { get; set; }

		[DataMember(Name = "failure")]
		public virtual bool IsFailure
		{
			get
			{
				// Code 0 and codes 200 to 299 count as success: 204 gives false, 404 and 500 give
				// true. Values written to the setter are discarded.
				return (int) Code != 0 && ((int) Code < 200 || (int) Code >= 300);
			}
			protected set
			{
			}
		}

		[DataMember(Name = "childCode")]
		public int? ChildCode { get; set; }

		public ActionResponseStatus()
		{
			Code = ActionResponseStatusCode.STATUS_CODE_OK;
		}
	}
}
