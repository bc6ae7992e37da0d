using System.Collections.Generic;

namespace Com.Pelvitia.Bspf.Lib
{
    /// <summary>
    /// IBspfContextを管理するマネージャー
    /// </summary>
    public interface IContextManager
    {
        /// <summary>
        /// 管理している全Contextのリスト
        /// </summary>
        /// <returns></returns>
        IEnumerable<IBspfContext> List();

        /// <summary>
        /// 指定IDのContext
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        IBspfContext this[string id] { get; }

        /// <summary>
        /// Contextの追加
        /// </summary>
        /// <param name="context"></param>
        void Add(IBspfContext context);

        /// <summary>
        /// Contextの削除
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        bool Remove(IBspfContext context);
    }
}
