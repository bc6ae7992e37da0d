/*
 * Holds the running action processors so they can all be cancelled together. Register, Unregister
 * and the snapshot taken for cancelling share one lock on the list.
 */
using System.Collections.Generic;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Dto
{
    /// <summary>
    /// 実行中のアクションプロセッサを保持し、まとめてキャンセルする。
    /// </summary>
    public class SimpleActionProcessorManager : IActionProcessorManager
    {
        private readonly List<IActionProcessor> Processors = new List<IActionProcessor>();

        public void CancelAll()
        {
            IActionProcessor[] running;
            lock (Processors)
            {
                // The copy is walked outside the lock, so a Cancel that calls Register or
                // Unregister does not change the list while the loop runs over it.
                running = Processors.ToArray();
            }
            foreach (var p in running)
            {
                p.Cancel();
            }
        }

        public void Register(IActionProcessor p)
        {
            lock (Processors)
            {
                Processors.Add(p);
            }
        }

        public void Unregister(IActionProcessor p)
        {
            lock (Processors)
            {
                Processors.Remove(p);
            }
        }
    }
}
