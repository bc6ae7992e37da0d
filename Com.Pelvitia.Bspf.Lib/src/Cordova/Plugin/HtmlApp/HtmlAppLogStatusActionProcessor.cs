/*
 * Reports how full the HTML app log store is for the current server. Execute gets the stored entry
 * count from HtmlAppLogManager and compares it with a fixed capacity of 1000. It returns the
 * count, the capacity, the remaining room and whether more logging is enabled. The parsed
 * arguments are used only to build the response.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity.Log;
using Com.Pelvitia.Bspf.Lib.Util;
using CDef = Com.Pelvitia.Bspf.Lib.Persistence.CDef;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.HtmlApp
{
    public class HtmlAppLogStatusActionProcessor : AbsHtmlAppActionProcessor
    {
        public override string Name
        {
            get { return "logStatus"; }
        }

        public override bool IsAsync
        {
            get
            {
                return false;
            }
        }
        public override IActionResponse Execute(string callbackId, string args)
        {
            var option = PluginUtil.ParseCommandOption<object>(args);

            var manager = Context.PersistenceManager.HtmlAppLogManager;
            var logStatus = new HtmlAppLogStatusResult
            {
                Capacity = 1000,
                Count = manager.Count(Context.Server.Id)
            };
            // For example, a count of 990 gives remain 10 and isEnabled true, and a count of 1000
            // gives 0 and false. A count above 1000 gives a negative remain, with isEnabled still
            // false.
            logStatus.Remain = logStatus.Capacity - logStatus.Count;
            logStatus.IsEnabled = logStatus.Remain > 0;
            var res = new HtmlAppActionResponse<HtmlAppLogStatusResult>(option);
            res.Result = logStatus;

            return res;
        }

        [DataContract]
        internal class HtmlAppLogStatusResult
        {
            [DataMember(Name = "count")]
            public int Count { get; set; }
            [DataMember(Name = "capacity")]
            public int Capacity { get; set; }
            [DataMember(Name = "remain")]
            public int Remain { get; set; }
            [DataMember(Name = "isEnabled")]
            public bool IsEnabled { get; set; }
        }
    }
}
