/*
 * Copies values by property name from one or more source objects onto a destination object, using
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Com.Velvitia.Lib.Common.Util
{
    /// <summary>
    /// リフレクション関連
    /// </summary>
    public static class ReflectionUtil
    {
        /// <summary>
        /// リフレクションを使用し、パラメータ[srcs]から同名プロパティに発見できた値を、接続先[dst]のプロパティにコピーします
        /// </summary>
        /// <param name="dst">値のコピー先</param>
        /// <param name="srcs">値のコピー元</param>
        public static void CopyProperties(object dst, params object[] srcs)
        {
            if (dst == null) return;

            Type t = dst.GetType();
            PropertyInfo[] piDsts = t.GetProperties();

            // Only writable destination properties are indexed, keyed by name.
            Dictionary<string, PropertyInfo> pDicDst = new Dictionary<string, PropertyInfo>();
            foreach (var piDst in piDsts)
            {
                if (!piDst.CanWrite) continue;

                pDicDst[piDst.Name] = piDst;
            }

            PropertyInfo pDst;
            // Sources are applied in order, so when two sources share a property name, the later
            // source's value is the one left on dst.
            foreach (var src in srcs)
            {
                PropertyInfo[] piSrcs = src.GetType().GetProperties();
                foreach (var piSrc in piSrcs)
                {
                    if (!piSrc.CanRead) continue;

                    if (!pDicDst.TryGetValue(piSrc.Name, out pDst)) continue;

                    // Any failure, such as a type mismatch or a getter that throws, is swallowed,
                    // and that destination property keeps its previous value.
                    try
                    {
                        pDst.SetValue(dst, piSrc.GetValue(src));
                    }
                    catch { }
                }
            }
        }
    }
}
