using System.IO;
using System.Threading.Tasks;

using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;

namespace Com.Pelvitia.Bspf.Lib.Logic {
	public class ApplicationLogSendingLogic : AbsLogSendingLogic {
		#region Protected Fields and Properties
		private static readonly ILog Logger = LogManager.GetLogger(typeof(ApplicationLogSendingLogic));

		public string AppenderName { get ; set; }
		
		#endregion
		
		
		#region Constructors
		
		/// <summary>Create an instance with options.
		/// </summary>
		/// <param name="context">context instance</param>
		public ApplicationLogSendingLogic(IBspfContext context) : base(context) {
			// By default the appender named "ApplicationLogAppender" in the log4net root is
			// uploaded.
			AppenderName = "ApplicationLogAppender";
		}

		#endregion

		protected override async Task ProcessMain() {
			var root = ((Hierarchy) Logger.Logger.Repository).Root;
			// The appender is looked up on the log4net root logger by name.
			var appender = root.GetAppender(AppenderName);
			
			// File appender is only supported now.
			if (appender == null) {
				return;
			}
			
			// An appender that is not a FileAppender becomes null here.
			await ProcessUploading(appender as FileAppender);
		}


		private async Task ProcessUploading(FileAppender fa) {
			var logPath = fa.File;
			var logFile = new FileInfo(logPath);

			// Returns quietly when the log file has not been created yet.
			if (!logFile.Exists) {
				return;
			}

			// The log file is read into memory; the stream's capacity leaves extra room beyond the
			// file's current length.
			using (var ms = new MemoryStream((int)logFile.Length + 10000))
			using (var fs = logFile.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
				await fs.CopyToAsync(ms);
				
				ms.Close();

				await CmsInterface.UploadApplicationLog(ms.ToArray());
			}
		}
	}
}
