/*
 * Answers the "updateAllRegisteredContents" action by parsing the arguments and always replying
 * with the not-supported failure status; no records are read or changed. The class is marked
 * obsolete.
 */
using Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Dto;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin.Main
{
	/// <summary>
	/// 管理コンテンツ一括更新アクションの実装クラスです。
	/// </summary>
	[System.Obsolete("v3.0 では選択更新処理が実装されるため未使用です。")]
	public class ActionUpdateAllRegisteredContentsProcessor : AbsActionProcessor
	{
		public override string Name { get { return "updateAllRegisteredContents"; } }

		public override bool IsAsync { get { return true; } }

		public override async Task<IActionResponse> ExecuteAsync(string callbackId, string args)
		{
			BasicActionArgument<SimpleEntityOperationArgument> arg = PluginUtil.ParseCommandOption<SimpleEntityOperationArgument>(args);
			// Task.FromResult wraps the already-built response, so the await completes at once
			// without any asynchronous work.
			return await Task.FromResult(new BasicActionResponse<int>(arg) { Status = new ActionResponseStatus() { Code = ActionResponseStatusCode.STATUS_CODE_FAILED_NOT_SUPPORTED } });
		}
	}
}
