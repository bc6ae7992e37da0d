/*
 * Base class for plugin action processors. It stores the plugin passed to Initialize and exposes
 * that plugin's context. Subclasses pick sync or async mode through IsAsync and override the
 * matching method, while the other method returns null. The base Cancel only sets IsCancelled, and
 * nothing here checks it.
 */
using Com.Pelvitia.Bspf.Lib.Util;
using System;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Main
{
    /// <summary>
    /// アクションプロセッサを実装しやすくするための抽象クラス実装．
    /// </summary>
    public abstract class AbsActionProcessor : IBspfActionProcessor
    {
        /// <see cref="IActionProcessor"/>
        public abstract string Name { get; }

        /// <see cref="IActionProcessor"/>
        /// <remarks>非同期プロセッサの場合は true を、同期プロセッサの場合は false をオーバーライドする。</remarks>
        public virtual bool IsAsync
        {
            // Defaults to async, so a synchronous subclass must override this to false and also
            // override Execute.
            get { return true; }
        }

        public virtual bool IsMultiProcessable
        {
            get { return false; }
        }

        public virtual bool IsCancelled { get; protected set; }

        public virtual void Cancel()
        {
            IsCancelled = true;
        }

        protected virtual BspfPlugin Plugin { get; private set; }

        /// <summary>
        /// Goes through Plugin, so reading Context before Initialize has run fails with a null
        /// reference.
        /// </summary>
        public IBspfContext Context
        {
            get { return Plugin.Context; }
        }

        public virtual void Initialize(BspfPlugin plugin)
        {
            Plugin = plugin;
        }

        /// <see cref="IActionProcessor"/>
        /// <remarks>非同期プロセッサを使用する場合はオーバーライドしない。同期プロセッサを使用する場合は override 必須。</remarks>
        public virtual IActionResponse Execute(string callbackId, string args)
        {
            // A synchronous processor that reaches this base method has not overridden Execute, so
            // it throws.
            if (!IsAsync)
            {
                throw new NotImplementedException("If mode is not async, you must implement Execute.");
            }
            return null;
        }

        /// <see cref="IActionProcessor"/>
        /// <remarks>同期プロセッサを使用する場合はオーバーライドしない。非同期プロセッサを使用する場合は override 必須。</remarks>
        public virtual Task<IActionResponse> ExecuteAsync(string callbackId, string args)
        {
            if (IsAsync)
            {
                throw new NotImplementedException("If mode is async, you must implement ExecuteAsync.");
            }
            return null;
        }
    }
}
