using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading.Tasks;

using log4net;

using Newtonsoft.Json;

using Com.Pelvitia.Cordova.Lib;
using Com.Pelvitia.Cordova.Lib.Commands;
using Com.Pelvitia.Cordova.Lib.Util;


namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin {
	/// <summary>
	/// Basic implementation of BSPF plug-in.
	/// </summary>
	public abstract class AbsBspfPlugin : BaseCommand, IBspfCordovaPlugin
	{
		private static ILog Logger = LogManager.GetLogger(typeof(AbsBspfPlugin));

		public abstract string CommandName { get; }

		protected virtual NativeScriptInterface NativeScriptInterface { get; private set; }

		public IBspfWebBrowser Browser { get { return NativeScriptInterface.Browser; } }

		public IBspfContext Context { get { return NativeScriptInterface.Context; } }

		protected readonly IDictionary<string, IActionProcessor> NameProcessorMap = new Dictionary<string, IActionProcessor>();

		protected AbsBspfPlugin() : base()
		{
		}

		public virtual void Initialize(NativeScriptInterface nsif)
		{
			NativeScriptInterface = nsif;
		}

		/// <summary>
		/// load processor instance by method name.
		/// </summary>
		/// <param name="methodName">method name</param>
		/// <returns>ActionProcessor instance</returns>
		protected virtual IActionProcessor LoadProcessor(string methodName)
		{
			if (NameProcessorMap.TryGetValue(methodName, out IActionProcessor p))
			{
				return p;
			}

			return null;
		}

		public void RegisterProcessor(IActionProcessor processor)
		{
			// A later processor with the same Name replaces the earlier one.
			NameProcessorMap[processor.Name] = processor;
		}

		/// <summary>
		/// Call method asynchronously or synchronously depending on whether the processor is async-capable or not 
		/// </summary>
		/// <param name='methodName'>method name</param>
		/// <returns>if processor is synchronous-processing, return just ActionResponse</returns>
		public override object InvokeMethodNamed(string callbackId, string methodName, params object[] args)
		{
			IActionProcessor proc = LoadProcessor(methodName);

			if (proc == null)
			{
				// Names with no processor fall through to the base Cordova dispatch.
				return base.InvokeMethodNamed(callbackId, methodName, args);
			}

			IActionProcessorManager man = Context.ActionProcessorManager;

			if (proc.IsAsync)
			{
				Logger.Info(methodName + " processor async is called.");

				// The async path returns the Task right away; the response is delivered later
				// through DispatchCommandResult, not as the return value.
				return Task.Run(async () =>
				{
					try {
						// The processor stays registered with the manager only while it runs, and
						// the finally block always unregisters it.
						if (man != null)
						{
							man.Register(proc);
						}

						// call async method
						IActionResponse res = await proc.ExecuteAsync(callbackId, args[0].ToString()) as IActionResponse;

						// A null response sends nothing, so the processor must dispatch its own
						// result.
						if (res != null) {
							// return ActionResponse in the manner of async
							base.DispatchCommandResult(new PluginResult(PluginResult.Status.OK, res), callbackId);
						}
					} catch (Exception e) {
						HandleException(e, callbackId, proc, args?.Length > 0 ? args[0]?.ToString() : null);
					} finally {
						if (man != null)
						{
							man.Unregister(proc);
						}
					}

				});
			}

			Logger.Info(methodName + " processor synchronizing is called.");

			try
			{
				if (man != null)
				{
					man.Register(proc);
				}

				// Only args[0] is passed on, so a call with no arguments throws here and goes
				// through HandleException.
				IActionResponse res = proc.Execute(callbackId, args[0].ToString());
				
				if (res != null)
				{
					// return ActionResponse in the manner of synchronizing
					base.DispatchCommandResult(new PluginResult(PluginResult.Status.OK, res), callbackId);
				}

				return res;
			}
			catch (Exception e)
			{
				// The sync path returns null after an error, and the error result has already been
				// dispatched.
				HandleException(e, callbackId, proc, args?.Length > 0 ? args[0]?.ToString() : null);
				return null;
			}
			finally
			{
				if (man != null)
				{
					man.Unregister(proc);
				}
			}
		}

		protected virtual void HandleException(Exception e, string callbackId, IActionProcessor proc, string arg)
		{
			Logger.Error("Unexpected error has occurred in plugin process.", e);
			// The error payload is an empty object, so the script gets no status code from this
			// default handler.
			base.DispatchCommandResult(new PluginResult(PluginResult.Status.ERROR, new object()), callbackId);
		}

		/// <summary>
		/// Process just completion.
		/// </summary>
		/// <param name='aa'>ActionArgument</param>
		/// <param name='res'>ActionResponse</param>
		public virtual void ProcessCompleted(IActionArgument aa, IActionResponse res = null)
		{
			if (aa == null)
			{
				// A CallbackId is required to route the result, so completion without an argument
				// is rejected.
				throw new ArgumentException("ActionArgument is required.");
			}

			if (res == null)
			{
				res = new BasicActionResponse<object>(aa);
			}

			base.DispatchCommandResult(new PluginResult(PluginResult.Status.OK, res), aa.CallbackId);
		}

		/// <summary>
		/// Process the failure completion.
		/// </summary>
		/// <param name='aa'>ActionArgument</param>
		/// <param name='code'>Error code</param>
		/// <param name='message'>The description message for the failure</param>
		/// <param name='res'>ActionResponse</param>
		public virtual void ProcessCompletedWithFailure(IActionArgument aa, int code, string message = null, IActionResponse res = null)
		{
			if (aa == null)
			{
				throw new ArgumentException("ActionArgument is required.");
			}

			if (res == null)
			{
				ActionResponseStatus st = new ActionResponseStatus();
				// The integer code is cast straight to the enum with no range check.
				st.Code = (ActionResponseStatusCode) code;
				st.Message = message;

				BasicActionResponse< object> res2 = new BasicActionResponse<object>(aa);
				res2.Status = st;
				res = res2;
			}

			// A failure is still sent with Cordova status OK; the failure shows only in the
			// response status.
			base.DispatchCommandResult(new PluginResult(PluginResult.Status.OK, res), aa.CallbackId);
		}

		/// <summary>
		/// Process the exception detected as an error.
		/// </summary>
		/// <param name='e'></param>
		/// <param name='res'></param>
		public virtual void ProcessError(Exception e, IActionArgument aa = null, IActionResponse res = null)
		{
			Logger.Warn(string.Format("In {0} plugin process, exception has occurred.", GetType().Name));

			if (aa == null)
			{
				// Without an argument no callback is known, so the message goes out with an empty
				// callback id.
				base.DispatchCommandResult(new PluginResult(PluginResult.Status.ERROR, e.Message), "");
				return;
			}

			if (res == null)
			{
				res = new BasicActionResponse<object>(aa, e);
			}

			base.DispatchCommandResult(new PluginResult(PluginResult.Status.ERROR, res), aa.CallbackId);
		}

		/// <summary>
		/// Parse JSON string into ActionArgument instance.
		/// </summary>
		/// <param name="opt">ActionArgument as a JSON string</param>
		/// <returns>ActionArgument instance</returns>
		protected BasicActionArgument<T_ARG> ParseCommandOption<T_ARG>(string opt)
		{
			// The option is a JSON array of strings: the first item is the argument JSON and the
			// optional second item is the callback id.
			List<string> opts = JsonUtil.Deserialize<List<string>>(opt);

			opt.ToString();

			// An empty array makes this index throw.
			var r = JsonUtil.Deserialize<BasicActionArgument<T_ARG>>(opts[0]);

			if (opts.Count >= 2)
			{
				r.CallbackId = opts[1];
			}

			return r;
		}
	}
}
