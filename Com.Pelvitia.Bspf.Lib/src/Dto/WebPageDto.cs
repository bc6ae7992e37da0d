using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

using log4net;

using System;
using System.Net.Http;

namespace Com.Pelvitia.Bspf.Lib.Dto {
	/// <summary>
	/// Information about a web page
	/// </summary>
	public class WebPageDto : IDisposable {
		#region Public Properties
		/// <summary>
		/// A URL of web page except for content.
		/// </summary>
		/// <remarks>
		/// <see cref="IsUrlDirect"/> is true when value exists.
		/// </remarks>
		public string Url {
			get;
			set;
		}
		/// <summary>
		/// A path of web page on content.
		/// </summary>
		public string Path {
			get;
			set;
		}
		/// <summary>
		/// Content
		/// </summary>
		/// <remarks>
		/// <see cref="IsContent"/> is true when value exists.
		/// </remarks>
		public Content Content {
			get;
			set;
		}
		/// <summary>
		/// True shows new tab is opened.
		/// </summary>
		public bool IsNewTab {
			get;
			set;
		}
		/// <summary>
		/// True shows CMS API
		/// </summary>
		public bool IsContentApi {
			get;
			set;
		}

		public IContentFileSystem ContentFileSystem { get; set; }

		public LoginUserDto LoginInfo { get; set; }
		public Server Server { get; set; }
		#endregion

		#region Public Properties (readonly)
		/// <summary>
		/// This shows <see cref="Content"/> is not null.
		/// </summary>
		public bool IsContent {
			get { return Content != null; }
		}
		/// <summary>
		/// This shows <see cref="Url"/> is not null.
		/// </summary>
		public bool IsUrlDirect {
			get { return Url != null; }
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Server and login are captured from the context when the page is created and are not
		/// refreshed afterwards.
		/// </summary>
		public WebPageDto(IBspfContext context) {
			this.Server = context.Server;
			this.LoginInfo = context.LoginInfo;
			this.IsNewTab = false;
		}
		#endregion

		#region IDisposable Methods
		/// <summary>
		/// Nothing is held, so disposing the page does nothing.
		/// </summary>
		public void Dispose() {
		}
		#endregion
	}
}
