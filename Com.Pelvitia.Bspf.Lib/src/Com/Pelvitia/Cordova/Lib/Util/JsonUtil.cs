using Newtonsoft.Json;

namespace Com.Pelvitia.Cordova.Lib.Util
{
	/// <summary>
	/// JSON of the bridge; [DataContract] classes use their [DataMember(Name)] names.
	/// </summary>
	public static class JsonUtil
	{
		public static string Serialize(object o)
		{
			return JsonConvert.SerializeObject(o);
		}

		public static T Deserialize<T>(string json)
		{
			return JsonConvert.DeserializeObject<T>(json);
		}
	}
}
