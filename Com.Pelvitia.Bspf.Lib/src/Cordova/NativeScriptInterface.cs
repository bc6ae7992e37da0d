using System;
using System.Collections.Generic;
using System.Linq;

using log4net;
using log4net.Repository.Hierarchy;

using Com.Pelvitia.Cordova.Lib;

namespace Com.Pelvitia.Bspf.Lib.Cordova
{
	/// <summary>
	/// The interface is provided to web pages.
	/// </summary>
	/// <remarks>This comment tag is used by Javascript:
	///	<para><see cref="Com.Pelvitia.Bspf.Lib.Cordova.NativeScriptInterface"/></para></remarks>
	/// <require class="Com.Pelvitia.Cordova.Lib.ICordovaWebBrowser"/>
	/// <require class="Com.Pelvitia.Cordova.Lib.CordovaCommandCall"/>
	/// <require namespace="PluginResult" class="Com.Pelvitia.Cordova.Lib.PluginResult"/>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class NativeScriptInterface
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(NativeScriptInterface));

		/***
		 * This member variable is supposed to be accessed by Javascript.
		 * Must not change to property. Because Javascript converts read only 
		 * property into function. It causes hard debugging.
		 */
		public readonly IBspfWebBrowser Browser;

		/***
		 * This member variable is supposed to be accessed by Javascript.
		 * Must not change to property. Because Javascript converts read only 
		 * property into function. It causes hard debugging.
		 */
		public readonly IBspfContext Context;

		public NativeExecution NativeExecution { get; set; }

		private readonly IDictionary<string, IBrowserDecorator> Decorators = new Dictionary<string, IBrowserDecorator>();

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="browser">A web browser which contains the instance.</param>
		public NativeScriptInterface(IBspfWebBrowser browser, IBspfContext c)
		{
			Browser = browser;
			Context = c;
		}

		/// <summary>
		/// Received the notify from JavaScript.
		/// </summary>
		/// <param name="cmd"></param>
		public void Notify(string cmd)
		{
			if (string.IsNullOrEmpty(cmd))
			{
				return;
			}

			Logger.Debug("Notify: " + cmd);

			// The decorator name is the text before the first '/'. A command with no '/' is looked
			// up whole.
			string decName = cmd.Split('/').FirstOrDefault();

			// A decorator whose name matches the first segment takes the command before Cordova
			// parsing is tried.
			if (Decorators.ContainsKey(decName))
			{
				Decorators[decName].HandleCommand(cmd);
			}
			else
			{
				CordovaCommandCall cc = CordovaCommandCall.Parse(cmd);

				// Commands that do not parse are dropped without logging.
				if (cc == null)
				{
					return;
				}

				// Parsed commands are lost if no NativeExecution has been assigned yet.
				NativeExecution?.ProcessCommand(cc);
			}
		}

		/// <summary>
		/// Register a new browser decorator to extend browser.
		/// </summary>
		/// <param name="d">Registered browser decorator</param>
		/// <param name="name">Name of browser decorator. Default is null.</param>
		public void RegisterDecorator(IBrowserDecorator d, string name = null)
		{
			// A null or empty name falls back to the decorator's own Name.
			if (string.IsNullOrEmpty(name))
			{
				name = d.Name;
			}

			// Browser must also implement ICordovaWebBrowser, or this cast throws.
			d.Browser = (ICordovaWebBrowser) Browser;
			// Add throws on a duplicate name, so each decorator name can be registered only once.
			Decorators.Add(name, d);
		}

		/// <summary>
		/// Processes Browser Navigation.
		/// </summary>
		/// <param name="url"></param>
		public void ProcessBrowserNavigated(Uri url = null)
		{
			// Every decorator re-injects its script on each navigation; the url argument is not
			// used.
			foreach (IBrowserDecorator d in Decorators.Values)
			{
				d.InjectScript();
			}
		}
	}
}
