/*
 * Handles the "operateContentAssign" action by parsing the command into an argument and branching
 * on its OperationType: Delete removes content assignments by id, Statistics reports the remaining
 * quantity, and any other value lists the assignments for the logged-in user on the current
 * server. Every branch wraps an OperateContentAssignResult in a BasicActionResponse, and each
 * result copies the context's offline flag when it is constructed.
 */
using System;
using System.Threading.Tasks;
using Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Main
{
    /// <summary>
    /// ActionOperateContentAssignProcessor.
    /// </summary>
    public class ActionOperateContentAssignProcessor : AbsActionProcessor
    {
        override public string Name
        {
            get
            {
                return "operateContentAssign";
            }
        }

        /// <summary>
        /// Executes the asynchronous native method with the command.
        /// </summary>
        /// <param name="callbackId">The callback id.</param>
        /// <param name="args">The command string.</param>
        /// <returns></returns>
        override public async Task<IActionResponse> ExecuteAsync(string callbackId, string args)
        {
            BasicActionArgument<OperateContentAssignArgument> arg = PluginUtil.ParseCommandOption<OperateContentAssignArgument>(args);
            // A command with no argument gets a fresh default instance, so reading OperationType
            // below does not dereference null.
            if (arg.Argument == null)
            {
                arg.Argument = new OperateContentAssignArgument();
            }

            OperationType operationType = arg.Argument.OperationType;   // Must not be NULL.
            if (operationType == OperationType.Delete)
            {
                OperateContentAssignResult operateResult = await this.Delete(arg.Argument);
                return new BasicActionResponse<OperateContentAssignResult>(arg)
                {
                    Result = operateResult
                };
            }
            else if (operationType == OperationType.Statistics)
            {
                OperateContentAssignResult searchResult = this.GetStatistics(arg.Argument);
                return new BasicActionResponse<OperateContentAssignResult>(arg)
                {
                    Result = searchResult
                };
            }
            else
            {
                // This branch covers Search and any other OperationType value besides Delete and
                // Statistics.
                OperateContentAssignResult searchResult = this.CreateSearchResult(arg.Argument);
                return new BasicActionResponse<OperateContentAssignResult>(arg)
                {
                    Result = searchResult
                };
            }
        }

        /// <summary>
        /// Only RemainingQuantity is filled in, so List stays null in the serialized result.
        /// </summary>
        private OperateContentAssignResult GetStatistics(OperateContentAssignArgument operateContentAssignArgument)
        {
            // remainingQuantity
            return new OperateContentAssignResult(Context)
            {
                RemainingQuantity = Context.PersistenceManager.ContentAssignManager.GetRemainingQuantity()
            };
        }

        /// <summary>
        /// CreateSearchResult.
        /// </summary>
        /// <param name="arg">The argument.</param>
        /// <returns>OperateContentAssignResult.</returns>
        private OperateContentAssignResult CreateSearchResult(OperateContentAssignArgument arg)
        {
            IContentAssignManager manager = Context.PersistenceManager.ContentAssignManager;

            // Rows are filtered by both the logged-in user's id and the current server's id, then
            // copied into an array for the result's List property.
            ContentAssign[] entries = manager.Select(Context.LoginInfo.UserId, Context.Server.Id).ToArray();
            return new OperateContentAssignResult(Context)
            {
                List = entries
            };
        }

        private async Task<OperateContentAssignResult> Delete(OperateContentAssignArgument arg)
        {
            IList<int> ids = arg.Ids;
            // A null or empty id list skips deletion, yet the method still returns a normal result
            // with no error status.
            if (ids != null && ids.Count > 0)
            {
                IContentAssignManager manager = Context.PersistenceManager.ContentAssignManager;
                manager.DeleteByIds(ids.ToArray());
            }
            // The returned result carries only the offline flag: List is null and
            // RemainingQuantity is 0.
            return new OperateContentAssignResult(this.Context);
        }

        /// <summary>
        /// This class supports OperationType "Statistics", "Search", "Delete".
        /// </summary>
        [DataContract]
        internal class OperateContentAssignArgument : SimpleEntityOperationArgument
        {
        }

        /// <summary>
        /// This class supports OperationType "Statistics", "Search", "Delete".
        /// </summary>
        [DataContract]
        internal class OperateContentAssignResult
        {
            /// <summary>
            /// The offline flag is read once here, so it reflects the context's state when the
            /// result is built, not when it is later serialized.
            /// </summary>
            internal OperateContentAssignResult(IBspfContext c)
            {
                this.IsOffline = c.IsOffline;
            }

            /// <summary>
            /// Gets or sets the is offline.
            /// </summary>
            [DataMember(Name = "offlineFlag")]
            public bool IsOffline { get; set; }

            /// <summary>
            /// Gets or sets the list for OperationType "Search".
            /// </summary>
            [DataMember(Name = "list")]
            public ContentAssign[] List { get; set; }

            /// <summary>
            /// Gets or sets the remaining quantity for OperationType "Statistics".
            /// </summary>
            [DataMember(Name = "remainingQuantity")]
            public int RemainingQuantity { get; set; }
        }
    }
}
