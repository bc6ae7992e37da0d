using System;
using System.Runtime.Serialization;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin {
	/// <summary>
	/// The request structure for plug-in. It's composed of a method name and method arguments.
	/// </summary>
	[DataContract]
	public class BasicActionArgument<T_ARG> : IActionArgument
	{
		[DataMember(Name = "eventId")]
		public string EventId { get; set; }

		[DataMember(Name = "method")]
		public string Method { get; set; }

		/// <summary>
		/// CallbackId has no DataMember, so it is set after parsing and is never read from the
		/// JSON.
		/// </summary>
		public string CallbackId { get; set; }

		[DataMember(Name = "argument")]
		public T_ARG Argument { get; set; }

		[DataMember(Name = "env")]
		public ActionEnvironment Environment { get; set; }

		public BasicActionArgument() : base()
		{
			// An empty string, not null, means no callback id was supplied.
			CallbackId = string.Empty;
		}
	}

	/// <summary>
	/// The record for the environment of JavaScript.
	/// </summary>
	[DataContract]
	public class ActionEnvironment {
		[DataMember(Name = "url")]
		public string Url { get; set; }
	}
}
