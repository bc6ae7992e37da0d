namespace Com.Pelvitia.Cordova.Lib
{
	/// <summary>
	/// Extends a browser with commands of its own, taken before Cordova parsing.
	/// </summary>
	public interface IBrowserDecorator
	{
		/// <summary>
		/// The first segment of the commands that this decorator handles.
		/// </summary>
		string Name { get; }

		ICordovaWebBrowser Browser { get; set; }

		void HandleCommand(string cmd);

		/// <summary>
		/// Called on every navigation to inject the decorator's script into the page.
		/// </summary>
		void InjectScript();
	}
}
