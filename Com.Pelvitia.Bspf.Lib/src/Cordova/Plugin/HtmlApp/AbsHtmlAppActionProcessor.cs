/*
 * Base for HtmlApp action processors. Initialize must run first to set the plugin, and Context is
 * reached through that plugin. IsAsync decides whether a subclass must override Execute or
 * ExecuteAsync, and the other method keeps its default null. Cancel only sets a flag, so long work
 * has to check IsCancelled itself.
 */
using System;
using System.Threading.Tasks;

using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.HtmlApp
{
    /// <summary>
    /// HtmlAppプラグインのアクションプロセッサを実装しやすくするための抽象クラス実装．
    /// （<see cref="Main.AbsActionProcessor"/> の HtmlApp 版）
    /// </summary>
    public abstract class AbsHtmlAppActionProcessor : IHtmlAppActionProcessor
    {
        /// <see cref="IActionProcessor"/>
        public abstract string Name { get; }

        /// <see cref="IActionProcessor"/>
        public virtual bool IsAsync
        {
            get { return true; }
        }

        public virtual bool IsCancelled { get; protected set; }

        public virtual void Cancel()
        {
            IsCancelled = true;
        }

        protected virtual HtmlAppPlugin Plugin { get; private set; }

        public IBspfContext Context
        {
            // Throws until Initialize has set Plugin.
            get { return Plugin.Context; }
        }

        public virtual void Initialize(HtmlAppPlugin plugin)
        {
            Plugin = plugin;
        }

        /// <see cref="IActionProcessor"/>
        public virtual IActionResponse Execute(string callbackId, string args)
        {
            if (!IsAsync)
            {
                // A subclass that makes IsAsync false but does not override Execute fails here
                // instead of returning a null response.
                throw new NotImplementedException("If mode is not async, you must implement Execute.");
            }
            return null;
        }

        /// <see cref="IActionProcessor"/>
        public virtual Task<IActionResponse> ExecuteAsync(string callbackId, string args)
        {
            if (IsAsync)
            {
                throw new NotImplementedException("If mode is async, you must implement ExecuteAsync.");
            }
            return null;
        }

        /// <summary>
        /// 呼び出し元のページ（引数の環境URL）を配信しているHTMLアプリのコンテンツ。見つからなければnull。
        /// </summary>
        protected Content GetContentOfApplication(IActionArgument aa)
        {
            // Needs an absolute environment URL. A missing argument, a missing environment, or a
            // relative or unparsable URL gives null.
            if (aa == null || aa.Environment == null || !Uri.TryCreate(aa.Environment.Url, UriKind.Absolute, out Uri url))
            {
                return null;
            }
            // The content comes from the available file system cache that serves this URL. When
            // there is no such cache, the result is null.
            var fs = Context.ContentFileSystemManager.GetAvailableFileSystemCacheByUrl(url);
            return fs == null ? null : fs.Content;
        }
    }
}
