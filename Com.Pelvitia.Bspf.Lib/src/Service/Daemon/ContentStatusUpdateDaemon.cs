/*
 * Runs on a timer and, on each tick, refreshes content status and then deletes expired contents.
 * Execute starts nothing while CurrentTask is non-null. It also does nothing when the context is
 * offline. Otherwise it awaits the status update task from the task manager, if there is one, and
 * then runs CleanupLogic. Errors are logged as warnings, and CurrentTask is cleared once the
 * guarded part ends.
 */
using System;
using log4net;
using Com.Pelvitia.Bspf.Lib.Logic;
using System.Threading.Tasks;
using Com.Pelvitia.Bspf.Lib.Dto;

namespace Com.Pelvitia.Bspf.Lib.Service.Daemon
{
    public class ContentStatusUpdateDaemon : AbsBspfTimerDaemon
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ContentStatusUpdateDaemon));

        public override int InitialInterval
        {
            // Converts the setting from seconds to milliseconds, so 60 gives 60000.
            get { return Context.Settings.IntervalContentUpdatingCheckSecond * 1000; }
        }

        public override int StartWaitInterval
        {
            // Uses the same setting and conversion as InitialInterval.
            get { return Context.Settings.IntervalContentUpdatingCheckSecond * 1000; }
        }

        /// <summary>
        /// コンテンツ更新確認を開始する。
        /// </summary>
        protected async override void OnTimer(object state)
        {

            // The bool from Execute is discarded; Execute logs and swallows errors from the update
            // and cleanup itself.
            await Execute();
        }

        public async Task<bool> Execute()
        {
            // These early returns sit outside the try, so the finally does not clear CurrentTask
            // for them.
            if(CurrentTask != null){
                return false;
            }

            // Offline counts as success (true) even though no work is done.
            if(Context.IsOffline){
                Logger.Info("Content status updating process does not execute as offline.");
                return true;
            }

            try
            {
                try
                {
                    Logger.Info("Start content status updating process.");
                    // The status update task is stored as CurrentTask and awaited, so expired content
                    // deletion below also removes the contents it has just marked deleted. It is null
                    // when an update is already running elsewhere.
                    this.CurrentTask = Context.TaskManager.ExecuteContentStatusUpdate();
                    if (this.CurrentTask != null) await this.CurrentTask;

                    CleanupLogic cleanup = new CleanupLogic(this.Context);

                    // Runs even when ExecuteContentStatusUpdate returned null.
                    int count = await cleanup.DeleteExpiredContents();
                    Logger.Info(count + " expired contents has been deleted.");

                    return true;
                }
                catch (Exception _error)
                {
                    Logger.Warn("Unexpected error has occurred in executing content status updating.", _error);
                    return false;
                }
            }
            finally
            {
                // Runs after both success and the caught failure, so the next tick can start a new
                // run.
                this.CurrentTask = null;
                Logger.Info("Start content status updating has done.");
            }
        }

    }
}
