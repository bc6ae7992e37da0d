/*
 * Handles the "operateDownloadState" plugin action by parsing the argument JSON and dispatching on
 * OperationType to delete, statistics or search. Cancel and any other type fall through to search.
 * Records are read through Context.PersistenceManager for the current user id and server id. Every
 * response is an OperateDownloadStateResult carrying the context's offline flag, and only search
 * fills List.
 */
using Com.Pelvitia.Bspf.Lib.Cms;
using Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Dto;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Main
{
	/// <summary>
	/// ダウンロード状態操作アクションの実装クラスです。
	/// </summary>
	public class ActionOperateDownloadStateProcessor : AbsActionProcessor
	{
		public override string Name { get { return "operateDownloadState"; } }

		public override bool IsAsync { get { return true; } }

		public override async Task<IActionResponse> ExecuteAsync(string callbackId, string args)
		{
			BasicActionArgument<OperateDownloadStateArgument> argObject = PluginUtil.ParseCommandOption<OperateDownloadStateArgument>(args);
			// A missing argument object is replaced by a default instance so OperationType can be
			// read safely.
			if (argObject.Argument == null)
			{
				argObject.Argument = new OperateDownloadStateArgument();
			}
			OperationType type = argObject.Argument.OperationType;
			if (type == OperationType.Delete)
			{
				OperateDownloadStateResult deleteResult = await Delete(argObject.Argument);
				return new BasicActionResponse<OperateDownloadStateResult>(argObject) { Result = deleteResult };

			}
			else if (type == OperationType.Statistics)
			{
				var statisticsResult = CreateStatisticsResult(argObject.Argument);
				return new BasicActionResponse<OperateDownloadStateResult>(argObject) { Result = statisticsResult };
			}
			else
			{
				var searchResult = CreateSearchResult(argObject.Argument);
				return new BasicActionResponse<OperateDownloadStateResult>(argObject) { Result = searchResult };
			}
		}

		private OperateDownloadStateResult CreateStatisticsResult(OperateDownloadStateArgument arg)
		{
			IBatchDownloadManager manager = Context.PersistenceManager.BatchDownloadManager;
            // SelectLatest is called with the user id, the server id and null as its third
            // argument.
            manager.SelectLatest(Context.LoginInfo.UserId, Context.Server.Id, null);

			// The statistics response carries only the offline flag; List stays null.
			return new OperateDownloadStateResult(Context);
		}

		private OperateDownloadStateResult CreateSearchResult(OperateDownloadStateArgument arg)
		{
			IDownloadStateManager manager = Context.PersistenceManager.DownloadStateManager;

			// Search takes the first 300 records in the order Select yields them. It ignores
			// ListingOption, so a client cannot page past that cap.
			DownloadState[] dataArray = manager.Select(Context.LoginInfo.UserId, Context.Server.Id)
				.Take(300)
				.ToArray();

			return new OperateDownloadStateResult(Context) { List = dataArray };
		}

		private async Task<OperateDownloadStateResult> Delete(OperateDownloadStateArgument arg)
		{
			IList<int> ids = arg.Ids;
			// With null or empty ids nothing is deleted, the reverse of the batch download delete,
			// where an empty list means every record.
			if (ids == null || ids.Count <= 0)
			{
				return new OperateDownloadStateResult(Context);
			}
			IDownloadStateManager manager = Context.PersistenceManager.DownloadStateManager;
            manager.DeleteByIds(ids.ToArray());
			return new OperateDownloadStateResult(Context);
		}

		/// <summary>
		/// 引数を表します。
		/// 共通の引数部分は、<see cref="SimpleEntityOperationArgument"/>を継承。
		/// 現在は、それ以外の引数は無いので、
		/// Constructorのみが存在します。
		/// </summary>
		[DataContract()]
		internal class OperateDownloadStateArgument : SimpleEntityOperationArgument
		{
		}

		/// <summary>
		/// 戻り値を表します。
		/// </summary>
		[DataContract()]
		internal class OperateDownloadStateResult
		{
			/// <summary>
			/// IsOffline is copied from the context when the result is created.
			/// </summary>
			internal OperateDownloadStateResult(IBspfContext c)
			{
				this.IsOffline = c.IsOffline;
			}

			/// <summary>
			/// オフラインフラグを取得または設定します。
			/// </summary>
			/// <value>
			/// <c>true</c> オフラインの時
			/// <c>false</c> それ以外
			/// </value>
			[DataMember(Name = "offlineFlag")]
			public bool IsOffline { get; set; }

			/// <summary>
			/// オペレーション結果内のダウンロード状態リストを取得または設定します。
			/// </summary>
			/// <value>オペレーション結果内のダウンロード状態リスト。</value>
			[DataMember(Name = "list")]
			public DownloadState[] List { get; set; }
		}
	}
}
