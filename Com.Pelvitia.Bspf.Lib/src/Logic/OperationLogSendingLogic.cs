using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity.Log;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib.Logic
{
    /// <summary>
    /// This is a class that implements the operation log transmission processing.
    /// </summary>
    public class OperationLogSendingLogic : AbsLogSendingLogic
    {
        /// <summary>
        /// This is a constructor.
        /// </summary>
        /// <param name="context">Context</param>
        public OperationLogSendingLogic(IBspfContext context) : base(context)
        {
        }

        /// <summary>
        /// This is a method to execute the operation log transmission processing.
        /// </summary>
        /// <returns>Task</returns>
        protected override async Task ProcessMain()
        {
            // Get OperationLogManager
            IOperationLogManager man = Context.PersistenceManager.OperationLogManager;

            man.Optimize();

            // Select a number of operation logs that had not been sent yet
            List<OperationLog> list = man.SelectForUploaded(Server.Id, 500).ToList<OperationLog>();

            // Repeat until all logs are sent
            while (list.Count > 0)
            {
                try
                {
                    await SendList(man, list);
                    Logger.Info(list.Count + " operation log sending has done.");
                }
                catch
                {
                    // Stop at the first failed batch. Failed logs go back to NotStarted, so
                    // reselecting would return the same batch and could loop without end.
                    break;
                }

                // Select a number of operation logs that had not been sent yet
                list = man.SelectForUploaded(Server.Id, 500).ToList<OperationLog>();
            }
        }

        /// <summary>
        /// This is an inner method to send the list.
        /// </summary>
        /// <param name="man">Operation log manager</param>
        /// <param name="list">List of operation logs</param>
        /// <returns>Task</returns>
        private async Task SendList(IOperationLogManager man, List<OperationLog> list)
        {
            // Stays Finished unless the catch below sets NotStarted.
            ProcessState state = ProcessState.Finished;
            try
            {
                // Update the process state to running
                foreach (OperationLog log in list)
                {
                    log.SynchStateAsProcessState = ProcessState.Running;
                }
                // The Running state is stored before the upload starts, so the whole batch is
                // marked as in progress while it is being sent.
                man.UpdateAll(list);

                await CmsInterface.UploadOperationAppLog(list);
            }
            catch (System.Exception e)
            {
                Logger.Warn("Error has occurred in HtmlAppLogSendingLogic.", e);
                state = ProcessState.NotStarted;
                // Rethrow so that ProcessMain ends the sending loop.
                throw;
            }
            finally
            {
                // Runs after both success and failure, so a batch is never left as Running: it
                // becomes Finished after an upload and NotStarted after a failure. An error here
                // is logged and swallowed, so on failure the upload exception still reaches the
                // caller.
                try
                {
                    foreach (OperationLog log in list)
                    {
                        log.SynchStateAsProcessState = state;
                    }
                    man.UpdateAll(list);
                }
                catch (System.Exception e)
                {
                    Logger.Error("Unexpected error has occurred.", e);
                }
            }
        }
    }
}
