/*
 * Every 10 seconds, unless the context is offline, works through the download queue for the
 * current user and server one entry at a time, then cleans up batch downloads that are not
 * finished. OnTimer keeps runs from overlapping by setting CurrentTask under a lock and clearing
 * it after the run. Execute sends a queue-empty message only when at least one entry completed,
 * some processed batch asked for a completion notice, and the user and server did not change
 * during the run.
 */
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Logic;
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System;
using System.Linq;
using System.Threading.Tasks;
using Com.Pelvitia.Bspf.Lib.Dto;

namespace Com.Pelvitia.Bspf.Lib.Service.Daemon
{
	public class ContentDownloadDaemon : AbsBspfTimerDaemon {
		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(ContentDownloadDaemon));

		public override int InitialInterval {
			get { return 10000; }
		}

		protected override async void OnTimer(Object state) {
			if(this.Context.IsOffline) return;
			lock(this) {
				// Checking and setting CurrentTask inside one lock stops two ticks from both
				// starting a run.
				if(this.CurrentTask != null) return;
				this.CurrentTask = this.Execute();
			}
			try {
				await this.CurrentTask;
			} catch (Exception ex3) {
				//Discard all tasks, but will not abort daemon
				Logger.Error("Unexpected error has occurred in ContentDownloadDaemon.",ex3);
			}
			// This is reached even after a failed run because the catch swallows the error, so the
			// next tick can start again.
			this.CurrentTask = null;
		}

		private async Task Execute()
		{
			Logger.Info("ContentDownloadDaemon has started.");
			if(this.Context.Server == null)
			{
				Logger.Warn("No server is detected, so ContentDownloadDaemon process is skipped.");
				return;
			}
			var toastShowFlg = false;
			var dlmgrCms = this.Context.PersistenceManager.BatchDownloadManager;
			var dlstateMgrCms = this.Context.PersistenceManager.DownloadStateManager;
			var downloadLogic = new QueuedContentDownloadLogic(this.Context);
			// User and server are captured here so the final check can spot a login or server
			// switch mid-run.
			var userId = this.Context.LoginInfo.UserId;
			var serverId = this.Context.Server.Id;
			int recordCount = 0;
			var batchTarget = dlstateMgrCms.SelectNextEntry(this.Context.LoginInfo.UserId, this.Context.Server.Id);
			while(batchTarget != null)
			{
				try
				{
					await downloadLogic.Execute(batchTarget);
					Nullable<int> batchDlId = batchTarget.BatchDownloadId;
					if(batchDlId != null)
					{
						var batch = dlmgrCms.SelectByKey(batchDlId.Value);
						if((batch != null) && (batch.CompletionNotice)) toastShowFlg = true;
					}
					++recordCount;

					//Other Daemons or APPs may work with queued batch, so wait a moment to allow them do so.
					await Task.Delay(50);
				}
				catch
				{
					Logger.Warn("ContentDownloadDaemon is terminated by exception. " + recordCount + " queued records are completed.");
				}

				batchTarget = dlstateMgrCms.SelectNextEntry(this.Context.LoginInfo.UserId, this.Context.Server.Id);
			}

			// For example, three entries completed, one of them in a batch with CompletionNotice,
			// and the same user and server, gives the message.
			if((recordCount > 0)
			   && toastShowFlg
			   && (userId == this.Context.LoginInfo.UserId)
			   && (serverId == this.Context.Server.Id))
			{
				this.ServiceMain.SendBspfMessage(new BspfMessageArgs(this.Context, BspfMessageArgs.MSG_DOWNLOAD_QUEUE_EMPTY, null));
			}
			//Cleaning up batch downloads
			await this.CleanupBatchDownload();

			Logger.Info("ContentDownloadDaemon has done. " + recordCount + " queued records are completed.");
		}

		/// <summary>
		/// A batch download is released to a count-zero reference.
		/// </summary>
		protected async Task CleanupBatchDownload()
		{
			var batchMgrCms = this.Context.PersistenceManager.BatchDownloadManager;
			// Only batches whose DownloadingState is not the Finished code are cleaned.
			var batches = batchMgrCms.SelectList(this.Context.LoginInfo.UserId, this.Context.Server.Id).Where(x => x.DownloadingState != ProcessState.Finished.Code).ToList();
			if (batches.Count <= 0) return;
			var batchLogic = new BatchDownloadLogic(this.Context);
			foreach(var batch in batches)
			{
				await batchLogic.Cleanup(batch);
			}
		}
	}
}
