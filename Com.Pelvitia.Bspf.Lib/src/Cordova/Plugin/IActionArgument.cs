/*
 * Arguments of an action: event ID, method, callback ID and ActionEnvironment.
 */
using System;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin
{
    public interface IActionArgument
    {
        string EventId { get; }
        string Method { get; }
        string CallbackId { get; }
        ActionEnvironment Environment { get; }
    }
}
