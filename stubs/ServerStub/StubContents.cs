// Stand-in for the CMS server: its content requests (see StubServer.cs).
using Newtonsoft.Json.Linq;

namespace Stubs.Server
{
	public partial class StubServer
	{
		/// <summary>Content requests of an authorized user; false when the path is not one of them.</summary>
		private bool ServeContents(StubContext c, string method, string path, JObject user)
		{
			return false;
		}

		/// <summary>Requests outside the API; false when the path is not one of them.</summary>
		private bool ServeOther(StubContext c, string method, string path)
		{
			return false;
		}
	}
}
