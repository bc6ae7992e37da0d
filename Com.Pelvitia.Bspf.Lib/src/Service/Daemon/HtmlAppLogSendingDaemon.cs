using System;
using System.Threading.Tasks;

using Com.Pelvitia.Bspf.Lib.Logic;
using Com.Pelvitia.Bspf.Lib.Service;

namespace Com.Pelvitia.Bspf.Lib.Service.Daemon
{
    /// <summary>
    /// ManagedHostからManagedApplicationへのログ送信デーモン。
    /// </summary>
    public class HtmlAppLogSendingDaemon : AbsBspfTimerDaemon
    {
        /// <summary>
        /// この周期は任意に設定できる。
        /// </summary>
        public override int InitialInterval
        {
            // Settings are in seconds; the timer takes milliseconds.
            get { return Context.Settings.IntervalHtmlAppLogSecond * 1000; }
        }

        /// <summary>
        /// 周期デーモンが同時に処理を開始しないよう周期毎に処理の時間をずらす。
        /// </summary>
        public override int StartWaitInterval
        {
            get {
                int ope = Context.Settings.IntervalOperationLogSecond;

                int log = Context.Settings.IntervalHtmlAppLogSecond;

                // When both intervals are equal, the first run is pushed 10 seconds later, e.g. 60
                // and 60 give 70000 ms, so this job does not start together with operation log
                // sending.
                return (ope == log ? log + 10: log ) * 1000;
            }
        }

        /// <summary>
        /// HTMLアプリログ送信を開始する。
        /// </summary>
        protected override async void OnTimer(object state)
        {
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

        /// <summary>
        /// ManagedHostからManagedApplicationへのログ送信処理を内部で実行
        /// </summary>
        public async Task<bool> Execute()
        {
            // Returns false while a previous send is still running, so sends never overlap.
            if(CurrentTask != null){
                return false;
            }
            try
            {
                HtmlAppLogSendingLogic logic = new HtmlAppLogSendingLogic(Context);

                this.CurrentTask = logic.Execute();

                // Exceptions from the sending logic pass through to the caller; OnTimer catches
                // them.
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
