/*
 * Disposable dictionary that can also return the key at a given index position.
 */
using System;
using System.Collections.Generic;

namespace Com.Pelvitia.Bspf.Lib.Dto
{
    /// <summary>
    /// 大容量ストレージクラス向けインターフェース
    /// </summary>
    public interface IKeyValueStorage<T_KEY, T_VALUE> : IDictionary<T_KEY, T_VALUE>, IDisposable
    {
        T_KEY KeyAt(int idx);
    }
}
