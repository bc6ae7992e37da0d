/*
 * Keeps the open tabs in a lock-guarded map keyed by tab ID, with "tab0" as the main tab, and
 * tracks the selected tab. A replaced or removed tab is disposed. Past the tab limit, a tab
 * request reuses the least recently selected non-main tab; otherwise a new tab gets the lowest
 * free "tabN" ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib.Dto {
	/// <summary>
	/// This includes all tabs and manages them.
	/// </summary>
	[Obsolete("Use IContextManager")]
	public class TabManagerDto : ITabManager {
		#region Public Constants

		/// <summary>
		/// 開くことのできるタブの数。Main以外。
		/// </summary>
		public const int COUNT_TABS__MAX_WITHOUT_MAIN = 4;

		#endregion

		#region プロパティ

		/// <inheritdoc />
		public virtual TabInfoDto MainTab {
			get {
				return this["tab0"];
			}
		}

		/// <inheritdoc />
		public TabInfoDto this[string tabId] {
			get {
				return TabMap[tabId];
			}
			set {
				// A null value removes the tab; otherwise the tab's ID is forced to match the key
				// so Add stores it under that key, re-entering this lock, which C# allows.
				lock (TabMap) {
					if (value == null) {
						this.Remove(tabId);
					} else {
						if (value.TabId != tabId) {
							value.TabId = tabId;
						}
						this.Add(value);
					}
				}
			}
		}

		/// <inheritdoc />
		public virtual TabInfoDto Add(TabInfoDto tab) {
			TabInfoDto old;

			lock (TabMap) {
				TabMap.TryGetValue(tab.TabId, out old);

				tab.RegisteredAt = DateTime.Now;
				tab.LastSelectedAt = DateTime.Now;

				TabMap[tab.TabId] = tab;

				// Storing the same object again keeps it alive; a different tab previously under
				// this ID is disposed, and the previous entry or null is returned.
				if (!ReferenceEquals(old, tab)) {
					old?.Dispose();
				}
			}

			return old;
		}

		/// <inheritdoc />
		public virtual TabInfoDto Remove(string tabId) {
			lock (TabMap) {
				if (!TabMap.TryGetValue(tabId, out var removed)) {
					return null;
				}

				TabMap.Remove(tabId);

				removed.Dispose();

				// A removed selected tab falls back to the main tab, so SelectedTab does not keep
				// pointing at a disposed tab.
				if (SelectedTab == removed) {
					this.SelectedTab = this.MainTab;
				}

				return removed;
			}
		}

		/// <inheritdoc />
		public virtual TabInfoDto SelectedTab { get; protected set; }

		/// <inheritdoc />
		public virtual TabInfoDto Select(string tabId) {
			// An unknown ID makes the indexer throw before assignment; the exception is swallowed,
			// so the previous selection stays and is returned.
			try {
				SelectedTab = this[tabId];
				SelectedTab.LastSelectedAt = DateTime.Now;
			} catch {
				;
			}

			return SelectedTab;
		}

		/// <inheritdoc />
		public bool IsTabExists(string tabId) {
			return TabMap.ContainsKey(tabId);
		}

		#region Lru
		/// <inheritdoc />
		public virtual TabInfoDto GetTabCreatedOrReused(IBspfContext context) {
			if (context == null) {
				throw new ArgumentException("Context is required.");
			}

			lock (TabMap) {
				// Count includes the main tab: with tab0 and tab1 to tab4 the count is 5, above 4,
				// so an existing tab is reused.
				if (TabMap.Count > COUNT_TABS__MAX_WITHOUT_MAIN) {
					return SelectLruTab();
				} else {
					var tab = new TabInfoDto(context.Service.CreateContext(context)) { TabId = GetPreferredTabIdNew() };
					Add(tab);
					return tab;
				}
			}
		}

		private TabInfoDto SelectLruTab(bool withMain = false) {
			lock (TabMap) {
				var ordered = TabMap.Values.Where(x => x.TabId != "tab0").OrderBy(x => x.LastSelectedAt);
				var target = ordered.FirstOrDefault();

				return target;
			}
		}

		public string GetPreferredTabIdNew() {
			lock (TabMap) {
				// Counts up from 1 over the sorted "tab" IDs and returns the first gap: tab1, tab3
				// gives tab2; tab1, tab2 gives tab3; none gives tab1.
				var tabs = TabMap.Values.Where(x => x.TabId != "tab0").OrderBy(x => x.TabId).Select(x => x.TabId);

				if (tabs.Count() <= 0)
					return "tab" + 1;

				int max = 0;

				foreach (var i in tabs) {
					//some tabs might be "menu0", "menu1"..., etc.
					if (i.IndexOf("tab") == 0) {
						try {
							var n = int.Parse(i.Substring("tab".Length));
							max++;

							if (max != n) {
								return "tab" + max;
							}
						} catch {
							;
						}
					}
				}

				max++;

				return "tab" + max;
			}
		}
		#endregion

		#region Notification
		public virtual async Task NotifyOfflineModeChanged(bool offline) {
			var tasks = new List<Task>();
			foreach (var tab in this.TabMap.Values) {
				if (tab == this.SelectedTab) {
					tasks.Add(tab.Context.WebViewManager.NotifyOfflineModeChanged(offline));
				}
			}

			await Task.WhenAll(tasks);
		}
		#endregion

		#region Tab States
		/// <inheritdoc />
		public virtual TabInfoDto UpdateTabState(string tabid, TabStateDto state) {
			// Returns null when the tab is missing or its UpdateState throws.
			try {
				return this[tabid].UpdateState(state);
			} catch {
				return null;
			}
		}
		#endregion
		#endregion

		#region Protected Fields
		/// <summary>
		/// Also the lock object for every synchronized tab operation.
		/// </summary>
		protected readonly IDictionary<string, TabInfoDto> TabMap = new Dictionary<string, TabInfoDto>();
		#endregion

		public IEnumerable<TabInfoDto> List() {
			IEnumerable<TabInfoDto> ret;
			lock (TabMap) {
				// A copy taken under the lock, so callers can enumerate while tabs change.
				ret = new List<TabInfoDto>(TabMap.Values);
			}

			return ret;
		}
	}
}
