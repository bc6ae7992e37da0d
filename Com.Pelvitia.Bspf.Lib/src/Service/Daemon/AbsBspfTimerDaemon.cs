/*
 * Runs a daemon's work on a System.Threading.Timer. OnInit creates the timer with a start delay of
 * StartWaitInterval milliseconds (default 10000, negatives clamped to 0) and a period of
 * InitialInterval milliseconds. ChangeInterval later reschedules both the delay and the period.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Util;

namespace Com.Pelvitia.Bspf.Lib.Service.Daemon {
    public abstract class AbsBspfTimerDaemon : AbsBspfDaemon {
        public Timer Timer { get; protected set; }

        public abstract int InitialInterval { get; }

        public virtual int StartWaitInterval => 10000;

        public virtual Task CurrentTask { get; protected set; }

        protected override void OnInit() {
            var waitBeforeStart = StartWaitInterval;
            if (waitBeforeStart < 0) {
                waitBeforeStart = 0;
            }
            var interval = InitialInterval;
            if (interval <= 0) {
                // A period of -1 means Timeout.Infinite, so the callback fires only once after the
                // start delay.
                interval = -1;
            }

            Timer = new Timer(OnTimer, Timer, waitBeforeStart, interval);
        }

        protected abstract void OnTimer(Object state);

        public override void Dispose() {
            try {
                Timer.Dispose();
            } catch {
                // ignored
            }
        }

        public void ChangeInterval(int intervalMillis) {
            if (intervalMillis <= 0) {
                // A non-positive interval stops the timer entirely, with no pending or repeating
                // callbacks.
                Timer.Change(-1, -1);
                return;
            }
            // Example: ChangeInterval(5000) waits 5 seconds before the next tick and then repeats
            // every 5 seconds.
            Timer.Change(intervalMillis, intervalMillis);
        }
    }
}
