/*
 * Handles the "downloadCommonResources" plugin action by running the common resource update and
 * returning an empty success response. Any exception is logged as a warning and turned into an
 * error response whose child code tells the caller whether a cached common resource already exists
 * for the current server.
 */
using log4net;
using System;
using System.Threading.Tasks;

using Com.Pelvitia.Bspf.Lib.Persistence;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Util;
using Com.Pelvitia.Bspf.Lib.Logic;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Main
{
    public class ActionDownloadCommonResourcesProcessor : AbsActionProcessor
    {
        /// <summary>
        /// Child codes set on failure: 1 when a cached common resource exists, 0 when none does.
        /// </summary>
        public const int CHILD_CODE_CACHE_EXISTS = 1;
        public const int CHILD_CODE_CACHE_NOT_EXISTS = 0;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ActionDownloadCommonResourcesProcessor));

        public override String Name
        {
            get
            {
                return "downloadCommonResources";
            }
        }

        public override async Task<IActionResponse> ExecuteAsync(String callbackId, String args)
        {
            BasicActionArgument<Object> parsedArgs = PluginUtil.ParseCommandOption<Object>(args);

            try
            {
                CommonResourceLogic commonResourceLogic = new CommonResourceLogic(this.Context);

                await commonResourceLogic.Update();

                return new BasicActionResponse<Object>(parsedArgs);
            }
            catch (Exception e)
            {
                ActionDownloadCommonResourcesProcessor.Logger.Warn("Exception is occurred in downloadCommonResources process.", e);

                // The cache lookup is keyed by the current server's Id.
                Content commonResource = this.Context.PersistenceManager.ContentCacheManager.GetCommonResource(this.Context.Server.Id);
                BasicActionResponse<Object> response = new BasicActionResponse<Object>(parsedArgs, e);
                // For example, if the update throws but an earlier copy is cached, the error
                // response carries child code 1.
                response.Status.ChildCode = commonResource == null ? CHILD_CODE_CACHE_NOT_EXISTS : CHILD_CODE_CACHE_EXISTS;
                return response;
            }
        }
    }
}
