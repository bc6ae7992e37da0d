/*
 * Implements the plug-in with the command name Bspf: its constructor initializes a fixed set of
 * action processors with this plug-in and stores them by name, method lookups use that map except
 * for moveTo, and processor exceptions are answered with error results that keep the request's
 * event id and a status code chosen by exception type.
 */
using System;
using System.Net.Http;

using Newtonsoft.Json;

using log4net;

using Com.Pelvitia.Cordova.Lib;
using Com.Pelvitia.Bspf.Lib.Util;
using Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Main;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin {
	public class BspfPlugin : AbsBspfPlugin
	{
		private static ILog Logger = LogManager.GetLogger(typeof(BspfPlugin));

		public override string CommandName
		{
			get
			{
				return "Bspf";
			}
		}

		/// <summary>
		/// Twenty processors are created once here and reused for every call on this plug-in; since
		/// the map is keyed by processor Name, a later processor with the same name would replace
		/// an earlier one.
		/// </summary>
		public BspfPlugin() : base()
		{
			RegisterProcessor(new ActionBspfInitProcessor());
			RegisterProcessor(new ActionCancelLoadingProcessor());
			RegisterProcessor(new ActionCheckConnectabilityProcessor());
			RegisterProcessor(new ActionCheckDownloadingProcessor());
			RegisterProcessor(new ActionDownloadCommonResourcesProcessor());
			RegisterProcessor(new ActionDownloadContentProcessor());
			RegisterProcessor(new ActionDownloadDirectProcessor());
			RegisterProcessor(new ActionExecExternalAppProcessor());
			RegisterProcessor(new ActionFinishLoginProcessor());
			RegisterProcessor(new ActionInsertOperationLogProcessor());
			RegisterProcessor(new ActionListMessageProcessor());
			RegisterProcessor(new ActionLoadContentsInfo());
			RegisterProcessor(new ActionLoginProcessor());
			RegisterProcessor(new ActionMenuItemProcessor());
			RegisterProcessor(new ActionMoveToOnlineLoginProcessor());
			RegisterProcessor(new ActionShowToastProcessor());
			RegisterProcessor(new ActionOperateBatchDownloadProcessor());
			RegisterProcessor(new ActionOperateContentAssignProcessor());
			RegisterProcessor(new ActionOperateContentProcessor());
			RegisterProcessor(new ActionOperateDownloadStateProcessor());
		}

		/// <summary>
		/// Hides the base method for AbsActionProcessor arguments so each processor is tied to this
		/// plug-in before it enters the map.
		/// </summary>
		private void RegisterProcessor(AbsActionProcessor p)
		{
			p.Initialize(this);
			base.RegisterProcessor(p);
		}

		protected override void HandleException(Exception exc, string callbackId, IActionProcessor proc, string arg)
		{
			// The argument is parsed again to recover the event id for the error response. A
			// malformed argument has none, so the plain error answer of the base class is sent.
			BasicActionArgument<object> ac;
			try
			{
				ac = PluginUtil.ParseCommandOption<object>(arg);
			}
			catch (Exception)
			{
				base.HandleException(exc, callbackId, proc, arg);
				return;
			}

			// Status by type: a BspfWebException that is not an auth error keeps its own
			// StatusCode through the response constructor, an auth error falls through to the
			// dispatch below, network exceptions get bad gateway, and all others end up as server
			// error because the constructor finds no more specific type.
			if (exc is BspfWebException)
			{
				BspfWebException be = (BspfWebException) exc;

				if (!HttpUtil.IsAuthError(be))
				{
					Logger.Warn("WebException has occurred in plugin process.", exc);
					base.DispatchCommandResult(new PluginResult(PluginResult.Status.ERROR, new BasicActionResponse<int>(ac, exc)), callbackId);
					return;
				}
			}
			else if (exc is System.Net.WebException || exc is HttpRequestException)
			{
				Logger.Warn("IOException has occurred in plugin process.", exc);

				BasicActionResponse<int> resbody = new BasicActionResponse<int>(ac);

				ActionResponseStatus st = new ActionResponseStatus()
				{
					Code = ActionResponseStatusCode.STATUS_CODE_FAILED_BAD_GATEWAY, 
					Message = exc.Message
				};

				resbody.Status = st;

				base.DispatchCommandResult(new PluginResult(PluginResult.Status.ERROR, resbody), callbackId);

				return;
			}
			else
			{
				// Detected unexpected exception.
				// Command error will be responsed.
				Logger.Error("Unexpected error has occurred in plugin process.", exc);
				base.DispatchCommandResult(new PluginResult(PluginResult.Status.ERROR, new BasicActionResponse<int>(ac, exc)), callbackId);
				return;
			}

			try
			{
				Logger.Info("Unauthorized status is detected.");
				// An auth error is dispatched here; the dispatch after the try block runs only if
				// this one throws.
				base.DispatchCommandResult(new PluginResult(PluginResult.Status.ERROR, new BasicActionResponse<int>(ac, exc)), callbackId);
				return;
			}
			catch (Exception e)
			{
				Logger.Error("Unexpected error has occurred in unauthorized process.", e);
			}

			base.DispatchCommandResult(new PluginResult(PluginResult.Status.ERROR, new BasicActionResponse<int>(ac, exc)), callbackId);
		}

		protected override IActionProcessor LoadProcessor(string methodName)
		{
			AbsActionProcessor proc = null;

			// moveTo gets a new, freshly initialized processor on each call instead of a shared
			// one from the map; other names go to the map, and an unknown name returns null so
			// InvokeMethodNamed falls back to the base class's method dispatch.
			switch(methodName)
			{
				case "moveTo":
					proc = new ActionMoveToProcessor();
					break;

				default:
					return base.LoadProcessor(methodName);
			}

			if (proc != null) {
				proc.Initialize(this);
			}

			return proc;
		}
	}
}
