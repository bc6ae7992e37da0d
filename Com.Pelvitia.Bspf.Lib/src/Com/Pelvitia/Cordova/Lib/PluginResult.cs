namespace Com.Pelvitia.Cordova.Lib
{
	/// <summary>
	/// The result of a command, sent back to the page's callback.
	/// </summary>
	public class PluginResult
	{
		public enum Status : int
		{
			NO_RESULT = 0,
			OK,
			CLASS_NOT_FOUND_EXCEPTION,
			ILLEGAL_ACCESS_EXCEPTION,
			INSTANTIATION_EXCEPTION,
			MALFORMED_URL_EXCEPTION,
			IO_EXCEPTION,
			INVALID_ACTION,
			JSON_EXCEPTION,
			ERROR
		}

		public Status Result { get; private set; }

		public object Message { get; private set; }

		public PluginResult(Status status, object message = null)
		{
			Result = status;
			Message = message;
		}
	}
}
