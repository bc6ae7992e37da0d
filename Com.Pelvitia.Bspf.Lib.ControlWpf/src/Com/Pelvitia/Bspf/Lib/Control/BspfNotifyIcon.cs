/*****************************************************
 * File Name: BspfNotifyIcon.cs
 *
 * Summary: #タスクトレイのアプリケーションアイコン
 *
 * Character-set: UTF-8
 * Line-feed    : CR+LF
 * Indent       : 4 space
 *****************************************************/

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using Com.Pelvitia.Bspf.Lib.Resource;
using Com.Pelvitia.Bspf.Lib.Resource.Resources;

namespace Com.Pelvitia.Bspf.Lib.Control
{
    #region BspfNotifyIcon タスクトレイのアイコンの処理に関するクラス
    /// <summary>
    /// タスクトレイのアイコンの処理に関するクラス
    /// </summary>
    public class BspfNotifyIcon : IDisposable
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(BspfNotifyIcon));

        /// <summary>
        /// Created once in the constructor. Balloons shown directly through this field skip the
        /// flag handling in this class, so a click on them behaves as it did for the balloon shown
        /// before.
        /// </summary>
        public readonly NotifyIcon NotifyIcon;

        /// <summary>
        /// True only while the balloon last shown through this class is the update notice.
        /// ShowUpdatableMessage sets it, and the other two Show methods clear it. The click handler
        /// reads it to decide whether to raise UpdateMesageClick.
        /// </summary>
        private bool isUpdatableMessageShown;

        #region Pro
        /// <summary>
        /// サービス
        /// </summary>
        public IBspfService BspfService { get; set; }
        #endregion Pro

        #region Event
        /// <summary>
        /// 更新通知メッセージ クリック時に呼ばれます。
        /// </summary>
        public event EventHandler UpdateMesageClick;
        #endregion Event

        #region BspfNotifyIcon(IContainer) NotifyIconクラスのオーバーロードコンストラクタ
        /// <summary>
        /// NotifyIconクラスのオーバーロードコンストラクタ
        /// </summary> 
        /// <param name="container">格納対象コンテナ</param>
        /// <returns>none</returns>
        public BspfNotifyIcon(IContainer container = null)
        {
            // With a container, the container also owns the icon and disposes it along with
            // itself. Without one, Dispose on this class is what removes the icon.
            NotifyIcon = (container == null ? new NotifyIcon() : new NotifyIcon(container));
            NotifyIcon.Icon = ControlResources.icon;
            // The icon appears in the tray as soon as the constructor runs, before any balloon is
            // requested.
            NotifyIcon.Visible = true;
            // Both handlers are attached for the icon's whole lifetime. They are never detached
            // before Dispose.
            NotifyIcon.BalloonTipClicked += NotifyIcon_BallonTipClicked;
            NotifyIcon.BalloonTipClosed += NotifyIcon_BalloonTipClosed;
        }
        #endregion

        #region NotifyIcon_BallonTipClosed() バルーンチップ エリア クローズ 処理
        /// <summary>
        /// Nothing happens on close, so isUpdatableMessageShown keeps its value until the next Show
        /// call.
        /// </summary>
        private void NotifyIcon_BalloonTipClosed(object sender, EventArgs e)
        {
        }
        #endregion

        #region NotifyIcon_BallonTipClicked() バルーンチップ エリア クリック 処理
        /// <summary>
        /// A balloon click raises UpdateMesageClick only when the balloon was showing the update message.
        /// </summary>
        private void NotifyIcon_BallonTipClicked(object sender, EventArgs e)
        {
            // Clicks on balloons from ShowBalloonTip or ShowDownloadQueueEmptyMessage fail this
            // test, because those methods clear the flag, so no event is raised for them.
            if (this.isUpdatableMessageShown && this.UpdateMesageClick != null)
            {
                // The delegate is copied to a local before the null check and the call, so a
                // subscriber removed between the test and the call cannot cause a null invocation.
                EventHandler eventHandler = this.UpdateMesageClick;
                if (eventHandler != null)
                {
                    eventHandler(this, e);
                }
            }
        }
        #endregion

        #region Dispose() Disposeメソッド
        /// <summary>
        /// Disposeメソッド
        /// </summary>
        public void Dispose() {
            // Any exception from disposing the icon is logged and not rethrown, so callers never
            // see a failure from Dispose.
            try
            {
                NotifyIcon.Dispose();
            } catch (Exception e)  
            {
                Logger.Error("Error has occurred in Dispose BspfNotifyIcon.", e);
            }
        }
        #endregion

        #region ShowBalloonTip バルーンチップ吹き出し表示
        /// <summary>
        /// バルーンチップ吹き出し表示
        /// </summary>
        /// <param name="length">表示継続時間 ※表示時間はOSで制御しているため設定値と異なる場合があります。 </param>
        /// <param name="title">吹き出しタイトル</param>
        /// <param name="message">吹き出しメッセージ</param>
        /// <param name="icon">吹き出しアイコン</param>
        /// <returns>none</returns>
        public void ShowBalloonTip(int length, string title, string message, ToolTipIcon icon = ToolTipIcon.Info) {
            // The flag is cleared first so that a click on this general-purpose balloon is not
            // reported as an update-notice click.
            isUpdatableMessageShown = false;
            NotifyIcon.ShowBalloonTip(length, title, message, icon);
        }
        #endregion

        #region ShowUpdatableMessage() 更新通知メッセージ表示
        /// <summary>
        /// 更新通知メッセージ表示
        /// </summary>
        /// <returns>none</returns>
        public  void ShowUpdatableMessage()
        {
            isUpdatableMessageShown = true;
            // The display time is 10 × 1000 = 10000 ms. The title and text come from resource
            // strings.
            NotifyIcon.ShowBalloonTip(10 * 1000, //10s
                                      ControlResources.Label_Info,
                                      MessageResources.Info_Updatable,
                                      ToolTipIcon.Info);
        }
        #endregion

        #region ShowDownloadQueueEmptyMessage() ダウンロードキュー空のメッセージ表示
        /// <summary>
        /// ダウンロードキュー空のメッセージ表示
        /// </summary>
        /// <returns>none</returns>
        public void ShowDownloadQueueEmptyMessage()
        {
            // The flag is cleared so that a click on the empty-queue notice is ignored by the
            // click handler.
            isUpdatableMessageShown = false;
            // The display time is 5 × 1000 = 5000 ms, half that of the update notice.
            NotifyIcon.ShowBalloonTip(5 * 1000, //5s
                                        ControlResources.Label_Info,
                                      MessageResources.Info_Download_Queue_Empty,
                                      ToolTipIcon.Info);
        }
        #endregion
    }
    #endregion
}
