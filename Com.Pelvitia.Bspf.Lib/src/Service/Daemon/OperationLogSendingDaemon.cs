using System;
using System.Threading.Tasks;

using Com.Pelvitia.Bspf.Lib.Logic;
using Com.Pelvitia.Bspf.Lib.Service;

namespace Com.Pelvitia.Bspf.Lib.Service.Daemon
{
    public class OperationLogSendingDaemon : AbsBspfTimerDaemon
    {
        public override int InitialInterval
        {
            get { return Context.Settings.IntervalOperationLogSecond * 1000; }
        }

        public override int StartWaitInterval
        {
            get { return Context.Settings.IntervalOperationLogSecond * 1000; }
        }

        /// <summary>
        /// オペレーションログ送信を開始する。
        /// </summary>
        protected async override void OnTimer(object state)
        {
            // Nothing is sent while offline.
            if(Context.IsOffline){
                return;
            }

            try
            {
                await Execute();
            }
            catch (Exception)
            {
                // A failed send is retried on the next timer tick.
            }

        }

        public async Task<bool> Execute()
        {
            // Returns false while a previous send is still running, so sends never overlap.
            if(CurrentTask != null){
                return false;
            }
            try
            {

                OperationLogSendingLogic logic = new OperationLogSendingLogic(Context);

                this.CurrentTask = logic.Execute();

                // Exceptions from the sending logic are not caught here and reach the caller;
                // OnTimer catches them.
                await CurrentTask;
            }
            finally
            {
                // Always cleared, even when the send throws, so one failure does not block later
                // runs.
                this.CurrentTask = null;
            }

            return true;
        }

    }
}
