using System;
using System.Diagnostics;

namespace Com.Pelvitia.Bspf.Mpdlr.Common
{
#if true
    /// <summary>
    /// ロガー
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// イベントID
        /// </summary>
        private static int EVENT_ID = 0;

        private static readonly TraceSource traceSource = new TraceSource("Logger");

        /// <summary>
        /// Verbose
        /// </summary>
        public static void Trace(string msg, params object[] args)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, EVENT_ID, msg, args);
        }

        /// <summary>
        /// Information
        /// </summary>
        public static void Information(string msg, params object[] args)
        {
            traceSource.TraceEvent(TraceEventType.Information, EVENT_ID, msg, args);
        }

        /// <summary>
        /// Warning
        /// </summary>
        public static void Warning(string msg, params object[] args)
        {
            traceSource.TraceEvent(TraceEventType.Warning, EVENT_ID, msg, args);
        }

        /// <summary>
        /// Error
        /// </summary>
        public static void Error(string msg, params object[] args)
        {
            traceSource.TraceEvent(TraceEventType.Error, EVENT_ID, msg, args);
        }

        public static void Error(Exception e)
        {
            string msg = string.Format("{0}\r\n{1}", e.Message, e.StackTrace);

            traceSource.TraceEvent(TraceEventType.Error, EVENT_ID, msg);
        }
    }
#endif
}
