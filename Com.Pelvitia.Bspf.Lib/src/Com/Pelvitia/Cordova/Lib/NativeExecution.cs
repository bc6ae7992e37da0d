using System;

using log4net;

using Com.Pelvitia.Cordova.Lib.Commands;
using Com.Pelvitia.Cordova.Lib.Util;

namespace Com.Pelvitia.Cordova.Lib
{
	/// <summary>
	/// Runs the commands of one browser and sends their results back to the page.
	/// </summary>
	public class NativeExecution
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(NativeExecution));

		private readonly ICordovaWebBrowser Browser;

		private readonly CommandFactory Factory;

		public NativeExecution(ICordovaWebBrowser browser, CommandFactory factory)
		{
			Browser = browser;
			Factory = factory;
		}

		/// <summary>
		/// Invokes the action on its command; an unknown service or action, or a failing one,
		/// answers the callback with an error.
		/// </summary>
		public void ProcessCommand(CordovaCommandCall cc)
		{
			BaseCommand command = null;
			try
			{
				command = Factory.CreateByServiceName(cc.Service, cc.Namespace);
				if (command == null)
				{
					SendResult(new PluginResult(PluginResult.Status.CLASS_NOT_FOUND_EXCEPTION, cc.Service), cc.CallbackId);
					return;
				}
				command.CordovaWebBrowser = Browser;
				command.OnCommandResult = SendResult;
				command.CurrentCommandCallbackId = cc.CallbackId;
				command.InvokeMethodNamed(cc.CallbackId, cc.Action, cc.Args);
			}
			catch (Exception e)
			{
				Logger.Warn("Command " + cc.Service + "/" + cc.Action + " failed.", e);
				SendResult(new PluginResult(e is MissingMethodException ? PluginResult.Status.INVALID_ACTION : PluginResult.Status.ERROR, e.Message), cc.CallbackId);
			}
		}

		/// <summary>
		/// Forgets the callbacks of the page that is left.
		/// </summary>
		public void ResetAllCommands()
		{
			foreach (var c in Factory.List())
			{
				c.CurrentCommandCallbackId = null;
			}
		}

		private void SendResult(PluginResult result, string callbackId)
		{
			if (string.IsNullOrEmpty(callbackId))
			{
				return;
			}
			Browser.ExecScript(string.Format("cordova.callbackFromNative({0}, {1}, {2});",
				JsonUtil.Serialize(callbackId), (int)result.Result, JsonUtil.Serialize(result.Message)));
		}
	}
}
