/*
 * Builds parameterless delegates that return a fixed value. GetFunctionDefault captures its
 * argument in a new closure on every call, while GetFunctionNull keeps one null-returning delegate
 * per reference type in a shared static map, so repeated calls for the same T return the same
 * instance.
 */
using System;
using System.Collections.Generic;

namespace Com.Velvitia.Lib.Common.Util
{
    /// <summary>
    /// 非同期処理関連
    /// </summary>
    public static class AsyncUtil
    {
        /// <summary>
        /// 指定する型を返す単純に関数を返す
        /// </summary>
        /// <typeparam name="T">関数の返り値の型</typeparam>
        /// <param name="ret">返り値</param>
        /// <returns></returns>
        public static System.Func<T> GetFunctionDefault<T>(T ret = default(T))
        {
            return () => ret;
        }

        /// <summary>
        /// 関数NULLが返される関数を返します（IsCompleted=true）
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static System.Func<T> GetFunctionNull<T>() where T : class
        {
            object func;
            if (ClassFuncMap.TryGetValue(typeof(T), out func))
            {
                return func as System.Func<T>;
            }

            System.Func<T> ret = () => null;
            // Reached only after the lookup missed, so Add does not meet an existing key here.
            ClassFuncMap.Add(typeof(T), ret);

            return ret;
        }

        /// <summary>
        /// Keyed by typeof(T). The 100 is only the starting capacity; the map grows past it.
        /// </summary>
        private static readonly Dictionary<Type, object> ClassFuncMap = new Dictionary<Type, object>(100);
    }
}
