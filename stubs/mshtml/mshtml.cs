// Stand-in for the mshtml COM interop assembly (Microsoft.mshtml), which no package registry serves. It
// declares only the members that Com.Pelvitia.Bspf.Lib.ControlWpf's obsolete BspfWebBrowser uses; on
// Windows the browser's document object implements the real interfaces.
namespace mshtml
{
	public interface HTMLDocument
	{
		IHTMLElementCollection getElementsByTagName(string v);
	}

	public interface IHTMLElementCollection : System.Collections.IEnumerable
	{
	}

	public interface IHTMLElement
	{
		object getAttribute(string strAttributeName, int lFlags = 0);
	}
}
