/*
 * Wraps a sequence of log entries of any type so it serializes under the "logs" name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Com.Pelvitia.Bspf.Lib.Cms.Dto
{
    [DataContract]
    public class LogSendingArgument<T_LOG>
    {
        [DataMember(Name="logs")]
        public IEnumerable<T_LOG> Logs { get; set; }
    }
}
