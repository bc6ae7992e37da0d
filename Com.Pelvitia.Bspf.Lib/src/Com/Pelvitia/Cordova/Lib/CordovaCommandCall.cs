using System;

namespace Com.Pelvitia.Cordova.Lib
{
	/// <summary>
	/// A command posted by a page: "&lt;Service&gt;/&lt;action&gt;/&lt;callbackId&gt;/&lt;JSON array of argument strings&gt;".
	/// </summary>
	public class CordovaCommandCall
	{
		/// <summary>
		/// The namespace searched first for a service given without one.
		/// </summary>
		public const string DEFAULT_NAMESPACE = "WPCordovaClassLib.Cordova.Commands";

		public string Service { get; private set; }

		public string Namespace { get; private set; }

		public string Action { get; private set; }

		public string CallbackId { get; private set; }

		public string Args { get; private set; }

		/// <summary>
		/// Parses a command string; null when it has no service, action and callback id. A
		/// service with dots names its namespace, e.g. "My.Commands.Echo".
		/// </summary>
		public static CordovaCommandCall Parse(string cmd)
		{
			if (string.IsNullOrEmpty(cmd))
			{
				return null;
			}
			string[] parts = cmd.Split(new[] { '/' }, 4);
			if (parts.Length < 3 || parts[0].Length == 0 || parts[1].Length == 0)
			{
				return null;
			}
			var cc = new CordovaCommandCall
			{
				Service = parts[0],
				Namespace = DEFAULT_NAMESPACE,
				Action = parts[1],
				CallbackId = parts[2],
				Args = parts.Length > 3 ? parts[3] : "",
			};
			int dot = cc.Service.LastIndexOf('.');
			if (dot > 0)
			{
				cc.Namespace = cc.Service.Substring(0, dot);
				cc.Service = cc.Service.Substring(dot + 1);
			}
			return cc;
		}
	}
}
