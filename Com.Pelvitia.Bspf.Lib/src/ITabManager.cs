using Com.Pelvitia.Bspf.Lib.Dto;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib
{
	/// <summary>
	/// TabManager
	/// </summary>
	[Obsolete("Use IContextManager")]
	public interface ITabManager
	{
		/// <summary>
		/// メインタブ情報
		/// </summary>
		TabInfoDto MainTab { get; }

		/// <summary>
		/// 指定IDのタブ情報
		/// </summary>
		/// <param name="tabId"></param>
		/// <returns></returns>
		TabInfoDto this[string tabId] { get; set; }

		/// <summary>
		/// タブ情報の追加
		/// </summary>
		/// <param name="tab"></param>
		/// <returns></returns>
		TabInfoDto Add(TabInfoDto tab);

		/// <summary>
		/// タブ情報の削除
		/// </summary>
		/// <param name="tabId"></param>
		/// <returns></returns>
		TabInfoDto Remove(string tabId);

		/// <summary>
		/// 選択中のタブ情報を取得
		/// </summary>
		TabInfoDto SelectedTab { get; }

		/// <summary>
		/// タブの選択
		/// </summary>
		/// <param name="tabId"></param>
		TabInfoDto Select(string tabId);

		/// <summary>
		/// タブが存在するかどうかを返す
		/// </summary>
		/// <param name="tabId"></param>
		/// <returns></returns>
		bool IsTabExists(string tabId);

		/// <summary>
		/// 新規タブ生成
		/// </summary>
		/// <returns></returns>
		TabInfoDto GetTabCreatedOrReused(IBspfContext context);

		/// <summary>
		/// オフライン状態変更
		/// </summary>
		/// <param name="offline"></param>
		Task NotifyOfflineModeChanged(bool offline);

		/// <summary>
		/// タブ状態の更新通知
		/// </summary>
		/// <param name="tabid"></param>
		/// <param name="state"></param>
		/// <returns></returns>
		TabInfoDto UpdateTabState(string tabid, TabStateDto state);

        /// <summary>
        /// タブのリスト
        /// </summary>
        /// <returns></returns>
        IEnumerable<TabInfoDto> List();
    }
}
