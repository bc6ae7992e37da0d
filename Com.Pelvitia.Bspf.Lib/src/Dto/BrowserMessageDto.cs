/*
 * Holds two small helpers: an immutable message tying a context to a URL and optional Content, and
 * a dictionary-backed IContextManager keyed by context Id.
 */
using System.Collections.Generic;

using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Cms;


namespace Com.Pelvitia.Bspf.Lib.Dto
{
    public class BrowserMessageDto {
        public readonly IBspfContext Context;
        public readonly string Url;
        public readonly Content Content;

        public BrowserMessageDto(IBspfContext context, string url, Content c = null) {
            this.Context = context;
            this.Url = url;
            this.Content = c;
        }
    }

    /// <summary>
    /// Not synchronized; callers share one dictionary.
    /// </summary>
    public class BspfContextManagerDto : IContextManager {
        protected readonly IDictionary<string, IBspfContext> ContextMap = new Dictionary<string, IBspfContext>();

        /// <summary>
        /// An unknown id returns null, because TryGetValue leaves the out value at its default.
        /// </summary>
        public IBspfContext this[string id] {
            get {
                IBspfContext ret;
                ContextMap.TryGetValue(id, out ret);
                return ret;
            }
        }

        /// <summary>Used internally.</summary>
        /// <param name="c">Added Cordova instance.</param>
        public void Add(IBspfContext c) {
            // Indexer assignment: a second context with the same Id replaces the first, and the
            // replaced one is not disposed.
            ContextMap[c.Id] = c;
        }

        /// <summary>
        /// Disposes the context only when it was actually in the map under its Id.
        /// </summary>
        public bool Remove(IBspfContext c) {
            bool ret = ContextMap.Remove(c.Id);
            if(ret) {
                c.Dispose();
            }
            return ret;
        }

        /// <summary>
        /// Returns the dictionary's live Values view, so adding or removing contexts while
        /// iterating throws.
        /// </summary>
        public IEnumerable<IBspfContext> List() {
            return ContextMap.Values;
        }
    }
}
