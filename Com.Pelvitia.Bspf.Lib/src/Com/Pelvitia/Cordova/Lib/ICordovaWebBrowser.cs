namespace Com.Pelvitia.Cordova.Lib
{
	/// <summary>
	/// A browser that runs the page side of the Cordova bridge.
	/// </summary>
	public interface ICordovaWebBrowser
	{
		/// <summary>
		/// Runs a script in the current page.
		/// </summary>
		void ExecScript(string script);

		/// <summary>
		/// Posts a message to the host of the browser.
		/// </summary>
		void PostMessage(string id, object data = null);
	}
}
