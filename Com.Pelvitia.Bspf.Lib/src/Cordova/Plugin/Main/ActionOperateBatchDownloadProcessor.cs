/*
 * Handles the "operateBatchDownload" plugin action by parsing the argument JSON and dispatching on
 * its OperationType to delete, cancel, statistics or search; any type other than the first three
 * falls through to search. Every branch works on batch download and download state records from
 * Context.PersistenceManager, scoped to the current login user id and server id. Each response is
 * built from an OperateBatchDownloadResult, which always copies the context's offline flag. Only
 * search fills List and only statistics fills RemainCount; delete and cancel return just the flag.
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
	/// 一括ダウンロード状況操作アクションの実装クラスです。
	/// </summary>
	public class ActionOperateBatchDownloadProcessor : AbsActionProcessor
	{
		public override string Name { get { return "operateBatchDownload"; } }

		public override bool IsAsync { get { return true; } }

		public override async Task<IActionResponse> ExecuteAsync(string callbackId, string args)
		{
			BasicActionArgument<OperateBatchDownloadArgument> argObject = PluginUtil.ParseCommandOption<OperateBatchDownloadArgument>(args);

			// A missing argument object is replaced by a default instance, so reading
			// OperationType below cannot fail on null and the default type picks the branch.
			if (argObject.Argument == null)
			{
				argObject.Argument = new OperateBatchDownloadArgument();
			}

			OperationType type = argObject.Argument.OperationType;

			if (type == OperationType.Delete)
			{
				OperateBatchDownloadResult deleteResult = await Delete(argObject.Argument);
				return new BasicActionResponse<OperateBatchDownloadResult>(argObject) { Result = deleteResult };
			}
			else if (type == OperationType.Cancel)
			{
				// Cancel runs synchronously and reports nothing back but the offline flag.
				Cancel(argObject.Argument);
				return new BasicActionResponse<OperateBatchDownloadResult>(argObject) { Result = new OperateBatchDownloadResult(Context) };
			}
			else if (type == OperationType.Statistics)
			{
				var statisticsResult = CreateStatisticsResult(argObject.Argument);
				return new BasicActionResponse<OperateBatchDownloadResult>(argObject) { Result = statisticsResult };
			}
			else
			{
				var searchResult = CreateSearchResult(argObject.Argument);
				return new BasicActionResponse<OperateBatchDownloadResult>(argObject) { Result = searchResult };
			}
		}

		private void Cancel(OperateBatchDownloadArgument arg)
		{
			IList<int> ids = arg.Ids;
			IBatchDownloadManager manager = Context.PersistenceManager.BatchDownloadManager;
			IEnumerable<BatchDownload> batchDownloadArray;

			// Null or empty ids mean every unfinished batch download of this user and server;
			// otherwise only the listed ids are taken. Finished ones are excluded in both cases,
			// so an already finished record keeps its original result reason instead of being
			// switched to Cancel.
			if (ids == null || ids.Count <= 0)
			{
				batchDownloadArray = manager.SelectList(
					Context.LoginInfo.UserId,
					Context.Server.Id).Where(x => x.DownloadingState != ProcessState.Finished.Code);
			}
			else
			{
				batchDownloadArray = manager.SelectList(
					Context.LoginInfo.UserId,
					Context.Server.Id).Where(x => ids.Contains(x.Id) && x.DownloadingState != ProcessState.Finished.Code);
			}

			// Materialised once so the query runs a single time, before the loop changes
			// DownloadingState, the field the filter reads.
			batchDownloadArray = batchDownloadArray.ToList();

			IDownloadStateManager downloadStateManager = Context.PersistenceManager.DownloadStateManager;
			foreach (BatchDownload batchDownload in batchDownloadArray)
			{
				// The entity is marked finished and cancelled in memory first. Only then are its
				// child download states cancelled and the parent record written back.
				batchDownload.DownloadingStateAsProcessState = ProcessState.Finished;
				batchDownload.ResultReasonAsDownloadResult = DownloadResult.Cancel;

				//
				// ダウンロード状態更新
				//
				downloadStateManager.CancelByParent(batchDownload);

				//
				// 一括ダウンロード状態更新
				//
				manager.Update(batchDownload);
			}
		}

		private OperateBatchDownloadResult CreateSearchResult(OperateBatchDownloadArgument arg)
		{
			IBatchDownloadManager manager = Context.PersistenceManager.BatchDownloadManager;
			// Without a ListingOption the first 50 matching records are returned. With one, Limit
			// and Offset are used as given, so Offset 50 and Limit 50 yield the 51st to 100th
			// matching records, and Limit 0 yields an empty list.
			int limit = 50;
			int offset = 0;
			ListingOption listingOption = arg.ListingOption;

			if (listingOption != null)
			{
				limit = listingOption.Limit;
				offset = listingOption.Offset;
			}

			//
			// バックアップ取得は、"自機-全データ** "という名前であるので、
			// 名前でフィルタリングしてしまう。
			// それはしたくないので、件数のみで明示的に弾く
			//
			BatchDownload[] dataArray = manager.SelectList(Context.LoginInfo.UserId, Context.Server.Id)
				.Where(x => x.CountOfAllContents + x.CountOfAllFolders + x.CountOfAllMiscs > 0)
				.Skip(offset)
				.Take(limit)
				.ToArray();

			// List holds only the page that passed the count filter. RemainCount stays 0.
			return new OperateBatchDownloadResult(Context) { List = dataArray };
		}

		private async Task<OperateBatchDownloadResult> Delete(OperateBatchDownloadArgument arg)
		{
			IBatchDownloadManager manager = Context.PersistenceManager.BatchDownloadManager;

			IList<int> ids = arg.Ids;
			// Unlike the download state action, an empty or null id list widens the delete to
			// every batch download id of this user and server, whatever its state.
			if (ids == null || ids.Count <= 0)
			{
				//
				//idsが指定されていない場合は、全件対象
				//
				ids = manager.SelectList(Context.LoginInfo.UserId, Context.Server.Id).Select((d) => d.Id).ToList();
			}
			//
			// 一括ダウンロード情報を削除
			//
			manager.DeleteByIdsFinished(ids.ToArray());

			// The result carries only the offline flag.
			return new OperateBatchDownloadResult(Context);
		}

		private OperateBatchDownloadResult CreateStatisticsResult(OperateBatchDownloadArgument arg)
		{
			IDownloadStateManager manager = Context.PersistenceManager.DownloadStateManager;
			// The count is taken from individual DownloadState records, not batch downloads,
			// keeping those whose state code is in ProcessState.RemainCodeList. Count() enumerates
			// the filtered query once.
			IEnumerable<DownloadState> downloadStateList = manager.Select(Context.LoginInfo.UserId, Context.Server.Id)
				.Where(x => ProcessState.RemainCodeList.Contains(x.DownloadingState));
			int remainCount = downloadStateList.Count();

			return new OperateBatchDownloadResult(Context)
			{
				RemainCount = remainCount,
			};
		}

		/// <summary>
		/// 引数を表します。
		/// 共通の引数部分は、<see cref="SimpleEntityOperationArgument"/>を継承。
		/// </summary>
		[DataContract()]
		internal class OperateBatchDownloadArgument : SimpleEntityOperationArgument
		{
			//Constructorのみが存在します。
		}

		/// <summary>
		/// 戻り値を表します。
		/// </summary>
		[DataContract()]
		internal class OperateBatchDownloadResult
		{
			/// <summary>
			/// Every result reads IsOffline from the context at construction, so the flag reflects
			/// the moment the response is built.
			/// </summary>
			internal OperateBatchDownloadResult(IBspfContext c)
			{
				this.IsOffline = c.IsOffline;
			}

			/// <summary>
			/// オペレーション結果内の一括ダウンロードリストを取得または設定します。
			/// </summary>
			/// <value>オペレーション結果内の一括ダウンロードリスト。</value>
			[DataMember(Name = "list")]
			public BatchDownload[] List { get; set; }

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
			/// 完了していない一括ダウンロード件数を取得または設定を行います。
			/// </summary>
			/// <value>完了していない一括ダウンロード件数。</value>
			[DataMember(Name = "remainCount")]
			public int RemainCount { get; set; }
		}
	}
}
