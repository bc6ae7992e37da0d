using System;
using System.Collections.Generic;
using System.Linq;

using log4net;

namespace Com.Pelvitia.Bspf.Lib.Cms
{
	/// <summary>
	/// Manages history for web browser navigation.
	/// </summary>
	public class WebPageHistoryManager
	{
		/// <summary>
		/// indicates the way of browser navigation.
		/// </summary>
		public enum BrowserNavigation
		{
			Browse, Reload, Back, Forward
		}

		private static readonly ILog Logger = LogManager.GetLogger(typeof(WebPageHistoryManager));

		/// <summary>
		/// The constructor.
		/// </summary>
		public WebPageHistoryManager()
		{
			Navigation = BrowserNavigation.Browse;
		}

		public BrowserNavigation Navigation { get; set; }

		private readonly IList<string> ignoreUrls = new List<string>();

		/// <summary>
		/// The URL is stored by its string form, and a URL that is already present is not added
		/// again.
		/// </summary>
		public void Push(Uri url)
		{
			if (!ignoreUrls.Contains(url.ToString()))
			{
				ignoreUrls.Add(url.ToString());
			}
		}

		public bool IsIgnore(Uri url)
		{
			// Matching is exact on the string form, so the same address spelled differently does
			// not match.
			return ignoreUrls.Contains(url.ToString());
		}
	}
}
