/*
 * Defines an exception that carries only a message, passed unchanged to Exception.
 */
using System;

namespace Com.Pelvitia.Bspf.Updator.App.Exceptions
{
    /// <summary>
    /// 更新処理の途中で処理を続けられなくなったことを表す例外
    /// </summary>
    public class ProcessException : Exception
    {
        public ProcessException(string message) : base(message)
        {
        }
    }
}
