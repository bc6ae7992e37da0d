/*
 * Two Cordova plugin actions expose the system's managed html app content to the web side. The
 * "operateContent" processor parses its JSON arguments and branches on the operation type. Delete
 * removes the selected contents through the content file system manager. Update hands them to a
 * batch download logic. Any other type runs a filtered, sorted and paged search over available
 * content. Each branch returns Content records along with the context's offline flag. The obsolete
 * "listContent" processor only searches: it passes the name to the cache manager's own search and
 * returns the whole sorted list without paging.
 */
using Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Dto;
using Com.Pelvitia.Bspf.Lib.Cordova.Plugin.HtmlApp;
using Com.Pelvitia.Bspf.Lib.Persistence;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using CDef = Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Main
{
    /// <summary>
    /// [BSPF独自プラグイン]
    /// システム内で管理しているhtmlAppを操作するプロセッサです。
    /// </summary>
    public class ActionOperateContentProcessor : AbsActionProcessor
    {
        /// <summary>
        /// このアクションのアクション名
        /// </summary>
        public override string Name { get { return "operateContent"; } }

        /// <see cref="IActionProcessor.IsAsync"/>
        public override bool IsAsync { get { return true; } }

        /// <see cref="IActionProcessor.ExecuteAsync"/>
        public async override Task<IActionResponse> ExecuteAsync(string callbackId, string args)
        {
            // When parsing yields no argument object, a default one is created so the later reads
            // of OperationType, Ids, Condition and ListingOption never dereference a null
            // argument.
            var argument = PluginUtil.ParseCommandOption<OperateContentArgument>(args);
            if (argument.Argument == null)
                argument.Argument = new OperateContentArgument();

            var operationType = argument.Argument.OperationType;
            // Any operation type other than Delete or Update falls through to the search branch.
            if (operationType == OperationType.Delete)
            {
                var res = await this.Delete(argument.Argument);
                return new BasicActionResponse<OperateContentResult>(argument)
                {
                    Result = res
                };
            }
            else if (operationType == OperationType.Update)
            {
                var res = await this.Update(argument.Argument);
                return new BasicActionResponse<OperateContentResult>(argument)
                {
                    Result = res
                };
            }
            else
            {
                var res = this.CreateSearchResult(argument.Argument);
                return new BasicActionResponse<OperateContentResult>(argument)
                {
                    Result = res
                };
            }
        }

        /// <summary>
        /// 管理対象外のContentType
        /// </summary>
        public static readonly string[] NotInForContent = ContentType.CodesOfNotContent;

        /// <summary>
        /// 削除処理です
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        async private Task<OperateContentResult> Delete(OperateContentArgument arg)
        {
            // Null or empty Ids return a result with only the offline flag set, so nothing is
            // looked up or deleted.
            if (arg.Ids == null || arg.Ids.Count <= 0)
            {
                return new OperateContentResult(this.Context);
            }
            var cm = this.Context.PersistenceManager.ContentCacheManager;
            // ToArray fixes the looked-up records once, so the deletion loop and the returned List
            // work on the same set.
            var data = cm.GetByKeys(arg.Ids).ToArray();

            var tasks = new List<Task>(data.Length);
            foreach (var d in data)
            {
                // All deletions are started before any is awaited. Task.WhenAll completes when
                // every one has finished, and if any faulted, awaiting it rethrows and no result
                // is returned.
                tasks.Add(this.Context.ContentFileSystemManager.Delete(d, this.Context.LoginInfo));
            }
            await Task.WhenAll(tasks);
            // The returned List holds the records as they were read before deletion.
            return new OperateContentResult(this.Context) { List = data };
        }

        /// <summary>
        /// 更新処理です
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        async private Task<OperateContentResult> Update(OperateContentArgument arg)
        {
            if (arg.Ids == null || arg.Ids.Count <= 0)
            {
                return new OperateContentResult(this.Context);
            }
            var cm = this.Context.PersistenceManager.ContentCacheManager;
            var data = cm.GetByKeys(arg.Ids).ToArray();

            // The whole array goes to the batch download logic in one awaited call, and the result
            // echoes the same records.
            await (new Logic.BatchDownloadLogic(Context)).RegisterUpdating(Context, data);

            return new OperateContentResult(this.Context) { List = data };
        }

        /// <summary>
        /// 検索処理を実施します
        /// </summary>
        /// <returns></returns>
        private OperateContentResult CreateSearchResult(OperateContentArgument arg)
        {
            var condNameValue = arg.Condition == null ? null : arg.Condition.ContentName;
            // Without a condition there is no name filter and no updatable-only filter.
            bool condUpdatableOnly = arg.Condition != null ? arg.Condition.UpdatableOnly : false;

            // The template is null, so name matching is not done by the cache manager but in
            // memory further down, unlike listContent.
            var srcCondition = Context.PersistenceManager.ContentCacheManager.SearchFromAvailable(null, Context.LoginInfo, Context.Server.Id);
            // Content types in NotInForContent are dropped. Sorting is by DownloadedAt descending,
            // ties by name ascending, then UUID descending, then status ascending. The later Where
            // filters keep this order.
            IEnumerable<Content> orderedResult = srcCondition
                .Where(x => { return !NotInForContent.Contains(x.ContentType); })
                //download済みDESC, 名称ASC, UUIDDESC, state順ASC
                .OrderByDescending(x => x.DownloadedAt)
                .ThenBy(x => x.ContentName)
                .ThenByDescending(x => x.ContentUuid)
                .ThenBy(x => x.ContentStatus);

            var condNameElms = string.IsNullOrWhiteSpace(condNameValue) ? new string[0] : condNameValue.Split(new char[] { ' ', '　' });

            IEnumerable<Content> condResult;
            //更新可能のみ
            if (condUpdatableOnly)
            {
                // Keeps only contents whose status equals the Updatable code.
                orderedResult = orderedResult.Where(x => x.ContentStatus == CDef.ContentStatus.Updatable.Code);
            }
            //名称
            if (condNameElms.Length > 0)
            {
                // A content matches only if its name contains every element (an AND match using
                // the ordinal, case-sensitive string.Contains).
                condResult = orderedResult.Where(c =>
                {
                    foreach (var str in condNameElms)
                    {
                        if (!c.ContentName.Contains(str)) return false;
                    }
                    return true;
                });
            }
            else
            {
                condResult = orderedResult;
            }

            // A missing listing option defaults to a limit of 50 and is written back into arg
            // before paging. List is then the page's Data materialized.
            if (arg.ListingOption == null)
            {
                arg.ListingOption = new ListingOption() { Limit = 50 };
            }
            var pageInfo = new ListingPageInfo<Content>(condResult, arg.ListingOption);

            return new OperateContentResult(this.Context)
            {
                List = pageInfo.Data.ToArray(),
                PageInfo = pageInfo
            };
        }

        /// <summary>
        /// 引数
        /// </summary>
        [DataContract]
        internal class OperateContentArgument : SimpleEntityOperationArgument
        {
            /// <summary>
            /// Adds the search condition to the shared Ids, operation type and listing option
            /// fields of the base argument.
            /// </summary>
            [DataMember(Name = "condition")]
            public OperateContentCondition Condition { get; set; }
        }

        /// <summary>
        /// 検索条件
        /// </summary>
        [DataContract]
        internal class OperateContentCondition : HtmlAppContentArgs
        {
            /// <summary>
            /// When true, the search keeps only contents in the Updatable status.
            /// </summary>
            [DataMember(Name = "updatableOnly")]
            public bool UpdatableOnly { get; set; }
        }

        /// <summary>
        /// 処理結果
        /// </summary>
        [DataContract]
        internal class OperateContentResult
        {
            /// <summary>
            /// IsOffline is captured from the context at construction, so even the early empty
            /// results report the offline state.
            /// </summary>
            internal OperateContentResult(IBspfContext c)
            {
                this.IsOffline = c.IsOffline;
            }
            [DataMember(Name = "offlineFlag")]
            public bool IsOffline { get; set; }
            [DataMember(Name = "list")]
            public Content[] List { get; set; }
            [DataMember(Name = "pageInfo")]
            public ListingPageInfo<Content> PageInfo { get; set; }
        }
    }

    /// <summary>
    /// [BSPF独自プラグイン] (※InDev) システム内で管理しているhtmlAppの詳細を取得するプロセッサです。
    /// Ver1.3.0のモック実装に必要であったアクションです。
    /// Ver1.3.1以降は <see cref="ActionOperateContentProcessor">ActionOperateContentProcessor</see>
    /// </summary>
    [Obsolete("Use ActionOperateContentProcessor")]
    public class ActionListContentProcessor : AbsActionProcessor
    {
        /// <summary>
        /// このアクションのアクション名
        /// </summary>
        public override string Name { get { return "listContent"; } }

        /// <see cref="IActionProcessor.IsAsync"/>
        public override bool IsAsync { get { return true; } }

        /// <see cref="IActionProcessor.ExecuteAsync"/>
        async public override Task<IActionResponse> ExecuteAsync(string callbackId, string args)
        {
            // Same default-argument pattern as operateContent, so a missing argument object means
            // an unfiltered search.
            var argument = PluginUtil.ParseCommandOption<ListContentArgument>(args);
            if (argument.Argument == null)
                argument.Argument = new ListContentArgument();

            var result = this.CreateSearchResult(argument.Argument);
            return new BasicActionResponse<ListContentResult>(argument)
            {
                Result = result
            };
        }

        /// <summary>
        /// 検索処理を実施します
        /// </summary>
        /// <returns></returns>
        private ListContentResult CreateSearchResult(ListContentArgument arg)
        {
            var condNameValue = arg.Condition == null ? null : arg.Condition.ContentName;

            // Here the name goes into the template passed to SearchFromAvailable, so the cache
            // manager's matching rules apply, and no content-type exclusion is done.
            var uc = Context.PersistenceManager.ContentCacheManager.SearchFromAvailable(new Content()
            {
                ContentName = condNameValue
            }, Context.LoginInfo, Context.Server.Id);

            // Each OrderBy replaces the previous ordering instead of adding a tiebreaker. Because
            // LINQ sorting is stable, the effective order is name ascending, then DownloadedAt
            // descending, then status ascending.
            var ordered = uc.OrderBy(x => x.ContentStatus)   //state順ASC
                .OrderByDescending(x => x.DownloadedAt)      //download済みDESC
                .OrderBy(x => x.ContentName);                //名称ASC
            return new ListContentResult()
            {
                List = ordered.ToArray()
            };
        }

        /// <summary>
        /// 引数クラス
        /// </summary>
        [DataContract]
        internal class ListContentArgument
        {
            /// <summary>
            /// Only ContentName from this condition is used by the search.
            /// </summary>
            [DataMember(Name = "condition")]
            public HtmlAppContentArgs Condition { get; set; }
        }

        /// <summary>
        /// 処理結果クラス
        /// </summary>
        [DataContract]
        internal class ListContentResult
        {
            /// <summary>
            /// Holds the full sorted list, with no paging information and no offline flag.
            /// </summary>
            [DataMember(Name = "list")]
            public Content[] List { get; set; }
        }
    }
}
