/*
 * Holds per-tab state. A required context supplies the server and login info, while the URL, ready
 * state and content are refreshed through UpdateState. Disposing the tab disposes its context.
 */
using System;
using Com.Pelvitia.Bspf.Lib.Cordova.Plugin;
using Com.Pelvitia.Bspf.Lib.Persistence.CDef;
using Com.Pelvitia.Bspf.Lib.Persistence.Entity;

namespace Com.Pelvitia.Bspf.Lib.Dto
{
    /// <summary>
    /// タブ機能の利用で必要となる情報を保持
    /// </summary>
    public class TabInfoDto : IDisposable
    {
        // タブIDを取得
        public string TabId { get; set; }

        // コンテキスト
        public readonly IBspfContext Context;

        // タブで表示したページに対応するサーバ情報を取得
        public Server Server { get { return Context.Server; } }

        // ログイン情報を取得
        public LoginUserDto LoginInfo { get { return Context.LoginInfo; } }

        // 当該タブがコンテンツ情報の表示要求を受け取った日時 (IVer.3.7.0)
        public DateTime? RegisteredAt { get; set; }

        // 当該タブが最後に選択された日時 (IVer.3.7.0)
        public DateTime LastSelectedAt { get; set; }

        // タブで表示したページのURLを取得
        public string Url { get; protected set; }

        // タブの読み込み状態を取得
        public ReadyState ReadyState { get; protected set; }

        // タブの読み込みが完了したかどうか
        public bool IsLoadCompleted { get { return this.ReadyState == ReadyState.Complete; } }

        // タブで表示したページのコンテンツ情報を取得。プラグインを利用してコンテンツ情報を返したページのみ有効
        public Content Content { get; protected set; }

        /// <summary>
        /// 標準アセットを呼んでいる状態かどうかを取得
        /// </summary>
        public bool IsShowingAsset
        {
            get
            {
                var url = this.Url;
                // URLs with the ms-appx: scheme point into the app package, which marks a built-in
                // asset page.
                return (!string.IsNullOrEmpty(url) && url.StartsWith("ms-appx:"));
            }
        }

        /// <summary>
        /// 現在処理中のタブがメインタブかどうかを取得
        /// </summary>
        public bool IsMainTab
        {
            // Only the tab with id "tab0" is the main tab.
            get { return (this.TabId == "tab0"); }
        }



        public readonly BspfPlugin Plugin;
        public readonly HtmlAppPlugin PluginHtmlApp;

        /// <summary>
        /// クラスの初期化を行う
        /// </summary>
        /// <param name="context"></param>
        public TabInfoDto(IBspfContext context, Content content = null)
        {
            if (context == null)
            {
                // The context is required because Server, LoginInfo and Dispose all read it.
                throw new ArgumentException("Context is required.");
            }

            this.Context = context;
            this.Content = content;
        }

        /// <summary>
        /// 状態を更新
        /// </summary>
        /// <param name="state"></param>
        public TabInfoDto UpdateState(TabStateDto state)
        {
            if (state == null)
            {
                return this;
            }

            // The URL is always overwritten, even with null; content is replaced only when the
            // state reports a change, which can set it to null.
            this.Url = state.Url;
            if (state.IsContentChanged)
            {
                this.Content = state.Content;
            }

            // A null ready state keeps the previous value.
            if (state.ReadyState != null)
            {
                this.ReadyState = state.ReadyState;
            }

            return this;
        }

        public void Dispose()
        {
            // The tab owns its context and disposes it along with itself.
            this.Context?.Dispose();
        }
    }
}
