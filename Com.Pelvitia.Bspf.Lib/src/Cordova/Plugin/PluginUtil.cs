/*
 * Parses the string a plugin method receives: a JSON array of strings whose first element is
 * itself the JSON of a BasicActionArgument. The optional second element is the callback id.
 */
using System.Collections.Generic;

using Com.Pelvitia.Cordova.Lib.Util;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin
{
    public static class PluginUtil {
        /// <summary>
        /// For example, ["{...}","cb7"] deserializes the first element and sets CallbackId to
        /// "cb7". With a single element, CallbackId keeps whatever the inner JSON supplied. An
        /// empty array throws on paramSeries[0].
        /// </summary>
        public static BasicActionArgument<T_ARG> ParseCommandOption<T_ARG>(string opt) {
            List<string> paramSeries = JsonUtil.Deserialize<List<string>>(opt);

            // ReParse for invalid parameters.
            BasicActionArgument<T_ARG> arg = JsonUtil.Deserialize<BasicActionArgument<T_ARG>>(paramSeries[0]);

            if(paramSeries.Count >= 2) {
                arg.CallbackId = paramSeries[1];
            }

            return arg;
        }
    }
}
