/*
 * Uploads this server's HTML app logs to the CMS in batches of up to 500. Each batch is marked
 * Running and saved, then uploaded. Its state is then set to Finished, or back to NotStarted if
 * the upload failed, and saved again. Batches repeat until the selection comes back empty or a
 * batch fails.
 */
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ProcessState = Com.Pelvitia.Bspf.Lib.Persistence.CDef.ProcessState;

namespace Com.Pelvitia.Bspf.Lib.Logic
{
    public class HtmlAppLogSendingLogic : AbsLogSendingLogic
    {
        public HtmlAppLogSendingLogic(IBspfContext context) : base(context)
        {

        }

        protected override async Task ProcessMain()
        {
            IHtmlAppLogManager man = Context.PersistenceManager.HtmlAppLogManager;
            man.Optimize();
            List<HtmlAppLog> list = man.SelectForUploaded(Server.Id, 500).ToList();
            while (list.Count > 0)
            {
                try
                {
                    await SendList(man, list);
                    Logger.Info(list.Count + " htmlapp log sending has done.");
                }
                catch
                {
                    // A failed batch ends the whole run; its logs are reset to NotStarted in
                    // SendList, and any remaining logs wait for a later run.
                    break;
                }
                
                list = man.SelectForUploaded(Server.Id, 500).ToList();
            }
        }

        private async Task SendList(IHtmlAppLogManager man, IList<HtmlAppLog> list)
        {
            var state = ProcessState.Finished;
            try
            {
                // Set running state
                foreach (HtmlAppLog l in list)
                {
                    l.SynchStateAsProcessState = ProcessState.Running;
                }
                // The Running state is saved before the upload starts.
                man.UpdateAll(list);
                await CmsInterface.UploadHtmlAppLog(list);
            }
            catch (Exception ex)
            {
                Logger.Warn("Error has occurred in HtmlAppLogSendingLogic.", ex);
                state = ProcessState.NotStarted;
                // Rethrown so that ProcessMain stops; the finally block still stores NotStarted.
                throw;
            }
            finally
            {
                // Errors while saving the final state are only logged, so they do not replace the
                // upload exception being rethrown.
                try
                {
                    foreach (HtmlAppLog l in list)
                    {
                        l.SynchStateAsProcessState = state;
                    }
                    man.UpdateAll(list);
                }
                catch (Exception ex)
                {
                    Logger.Error("Unexpected error has occurred.", ex);
                }

            }
        }
    }
}
