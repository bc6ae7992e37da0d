/*
 * Checks a module update server every 12 hours for newer modules and announces them. Execute
 * returns false without contacting the server when the updater executable is missing or the server
 * URL is empty. It also returns false when the server reports no newer modules. Otherwise it calls
 * ProcessDownloadingAfterConfirm, which sends an MSG_UPDATE_AVAILABLE message through
 * Context.Service. That message carries the logic instance and the module list rather than
 * downloaded files. ProcessDownloadingFirst takes a different route: it downloads the modules
 * first and announces them only if the download succeeds.
 */
using System;
using System.IO;
using System.Linq;
using log4net;
using Com.Pelvitia.Bspf.Lib.Logic;
using Com.Pelvitia.Bspf.Mpdlr.Common;
using System.Collections.Generic;
using Com.Pelvitia.Bspf.Lib.Dto;
using Com.Pelvitia.Bspf.Lib.Util;
using System.Threading.Tasks;
using Com.Pelvitia.Bspf.Lib.Service.Daemon;

namespace Com.Pelvitia.Bspf.Lib.Service.Daemon
{
    /// <summary>
    /// MPA更新確認デーモン。
    /// </summary>
    public class SelfUpdateCheckDaemon : AbsBspfTimerDaemon
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SelfUpdateCheckDaemon));

        public override int InitialInterval
        {
            // 43200 seconds times 1000 gives 43,200,000 ms, which is 12 hours and fits in an int.
            get { return 43200 * 1000; }
        }

        /// <summary>
        /// MPA更新確認を開始する。
        /// </summary>
        protected override async void OnTimer(object state)
        {

            bool newerModuleExists = false;

            Logger.Info("MPA update check start.");

            try
            {

                // OnTimer is async void, so this catch is what keeps failures from Execute, such
                // as a failed server query, from escaping the timer callback.
                newerModuleExists = await Execute();

                Logger.Info("MPA update check end (" + (newerModuleExists ? "Newer module exists" : "No newer module exists") + ").");
            }
            catch (Exception _error)
            {
                Logger.Warn("MPA update check is failed.", _error);
            }

        }

        /// <summary>
        /// MPA更新確認処理。
        /// </summary>
        /// <returns>true:アップデート情報メッセージを発行済み。false:アップデート情報なし。</returns>
        public async Task<bool> Execute()
        {
            // The updater must exist on disk before any update check is attempted.
            FileInfo updator = SystemUtil.PathOfUpdateApplication;

            if (!updator.Exists)
            {
                //本来、このエラーは発生しないはず。
                Logger.Warn("Updator application is not found '" + updator.FullName + "'.");

                return false;
            }

            string urlBaseModuleUpdateServer = Context.Settings.UrlBaseModuleUpdateServer;
            // A null or empty URL skips the check and returns false.
            if (string.IsNullOrEmpty(urlBaseModuleUpdateServer))
            {
                Logger.Warn("ModuleUpdateServer is not set, so updating check process is skipped.");

                return false;
            }

            // ダウンロード毎にUpdateClientを生成
            SelfUpdatingLogic logic = new SelfUpdatingLogic(
                Context,
                urlBaseModuleUpdateServer,
                string.Empty,
                Context.Settings.UpdateServerTimeoutMillis
            );
        
            // An empty result ends the check with false; any entries lead to a message.
            IList<UpdateModuleListResponse> updateAvailable =  await logic.CheckNewerVersionAvailable();            


            // 最新モジュールが無い
            if (updateAvailable.Count <= 0)
            {
                Logger.Info("Current module is newest as no update module is available.");

                return false;
            }

            // Execute only ever takes the confirm-first path, and returns true once the message
            // has been sent.
            return ProcessDownloadingAfterConfirm(logic, updateAvailable);            
        }

        private bool ProcessDownloadingFirst(SelfUpdatingLogic logic, IList<UpdateModuleListResponse> updateAvailable)
        {
            //更新対象モジュールのダウンロード
            UpdateIF.UpdateStatus status = logic.ExecuteUpdate(updateAvailable);
            // Any status other than SUCCESS stops here, and no message is sent.
            if (status != UpdateIF.UpdateStatus.SUCCESS)
            {
                Logger.Warn("Downloading update module failed (" + status + ")");
                return false;
            }

            // Only the first entry's UpdateVersionNo goes into the version string, and the
            // argument comes from the logic instance for the whole list.
            SelfUpdateInfoDto _dto = new SelfUpdateInfoDto(logic.CreateArgument(updateAvailable), SystemUtil.GetVersionString(updateAvailable[0].UpdateVersionNo, true));

            Context.Service.SendBspfMessage(new BspfMessageArgs(Context, BspfMessageArgs.MSG_UPDATE_AVAILABLE, _dto));

            return true;
        }

        private bool ProcessDownloadingAfterConfirm(SelfUpdatingLogic logic, IList<UpdateModuleListResponse> updateAvailable)
        {
            // 最新モジュールが見つかったら確認聞く
            SelfUpdateInfoDto _dto = new SelfUpdateInfoDto(logic, updateAvailable, SystemUtil.GetVersionString(updateAvailable[0].UpdateVersionNo, true));

            Context.Service.SendBspfMessage(new BspfMessageArgs(Context, BspfMessageArgs.MSG_UPDATE_AVAILABLE, _dto));

            return true;
        }
    }
}
