/*
 * Base for cache managers over one entity type, holding the context its subclasses use to reach
 * persistence.
 */
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using log4net;

namespace Com.Pelvitia.Bspf.Lib.Cms.Impl
{
    public class AbsSqliteCacheManagerImpl<T> where T : AbsBspfEntity
    {
        /// <summary>
        /// Because the field is static in a generic class, each entity type T gets its own logger.
        /// </summary>
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(AbsSqliteCacheManagerImpl<T>));

        public readonly IBspfContext Context;

        protected AbsSqliteCacheManagerImpl(IBspfContext c)
        {
            this.Context = c;
        }
    }
}
