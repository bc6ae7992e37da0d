using System;
using System.Reflection;

namespace Com.Pelvitia.Cordova.Lib.Commands
{
	/// <summary>
	/// Base of the commands (plugins) that pages call through the bridge.
	/// </summary>
	public abstract class BaseCommand : IDisposable
	{
		/// <summary>
		/// The browser of the page that called this command.
		/// </summary>
		public ICordovaWebBrowser CordovaWebBrowser { get; set; }

		/// <summary>
		/// The callback of the call being processed; results dispatched without a callback id go
		/// there.
		/// </summary>
		public string CurrentCommandCallbackId { get; set; }

		/// <summary>
		/// Receives each result with its callback id (set by <see cref="NativeExecution"/>).
		/// </summary>
		public Action<PluginResult, string> OnCommandResult { get; set; }

		/// <summary>
		/// Invokes the public method named like the action with the arguments.
		/// </summary>
		public virtual object InvokeMethodNamed(string callbackId, string methodName, params object[] args)
		{
			MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance);
			if (m == null)
			{
				throw new MissingMethodException(GetType().Name, methodName);
			}
			try
			{
				return m.Invoke(this, args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		public void DispatchCommandResult(PluginResult result, string callbackId = "")
		{
			OnCommandResult?.Invoke(result, string.IsNullOrEmpty(callbackId) ? CurrentCommandCallbackId : callbackId);
		}

		public virtual void Dispose()
		{
		}
	}
}
