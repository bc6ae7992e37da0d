/*
 * Base for background daemons: BspfService constructs each one without arguments, then Initialize
 * stores the service and runs the subclass's OnInit. Context always reads the service's current
 * main context.
 */
using Com.Pelvitia.Bspf.Lib.Util;
using System;
using System.Runtime.CompilerServices;

namespace Com.Pelvitia.Bspf.Lib.Service.Daemon {
    public abstract class AbsBspfDaemon : IDisposable {
        public BspfService ServiceMain { get; private set; }

        public IBspfContext Context => ServiceMain.ContextMain;

        protected abstract void OnInit();


        public AbsBspfDaemon() {

        }

        /// <summary>
        /// デーモンを初期化する。
        /// </summary>
        /// <param name="srv"></param>
        public void Initialize(BspfService srv) {
            this.ServiceMain = srv;
            OnInit();
        }

        public virtual void Dispose() {

        }
    }
}
