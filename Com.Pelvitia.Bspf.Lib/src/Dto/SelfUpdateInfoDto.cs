/*
 * Has two modes. One carries a ready command-line argument; the other carries update logic and
 * module responses. Execute runs the update on a thread-pool thread and, only on success, fills
 * CommandLineArgument from the modules.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Com.Pelvitia.Bspf.Lib.Logic;
using Com.Pelvitia.Bspf.Mpdlr.Common;
using static Com.Pelvitia.Bspf.Mpdlr.Common.UpdateIF;

namespace Com.Pelvitia.Bspf.Lib.Dto
{
    /// <summary>
    /// 引数文字列を表現するクラス
    /// </summary>
    public class SelfUpdateInfoDto
    {
        public String CommandLineArgument;
        public String NextVersionString;

        public SelfUpdatingLogic UpdateChecker;
        public IList<UpdateModuleListResponse> ModuleResponses;

        /// <summary>
        /// In this mode Execute does nothing and the argument given here is kept.
        /// </summary>
        public SelfUpdateInfoDto(string cmdArgs, string nextVersion = null)
        {
            this.CommandLineArgument = cmdArgs;
            this.NextVersionString = nextVersion;
        }
        public SelfUpdateInfoDto(SelfUpdatingLogic logic, IList<UpdateModuleListResponse> modules, string nextVersion = null)
        {
            this.UpdateChecker = logic;
            this.ModuleResponses = modules;
            this.NextVersionString = nextVersion;
        }

        /// <summary>
        /// 記録しているデータを元にコマンドライン情報を準備します
        /// </summary>
        /// <returns></returns>
        public async Task Execute()
        {
            // Both values are needed; if either is null the call completes without doing anything.
            if (UpdateChecker != null && ModuleResponses != null)
            {
                // Task.Run keeps the update off the caller's thread, and an exception thrown in
                // Process surfaces through this await.
                await System.Threading.Tasks.Task.Run(this.Process);
            }
        }

        private void Process()
        {
            var status = UpdateChecker.ExecuteUpdate(ModuleResponses);
            if (status != UpdateStatus.SUCCESS)
            {
                // Any status other than SUCCESS aborts here, before CommandLineArgument is
                // produced.
                throw new Exception("Download failure as " + status + ".");
            }

            // Reached only after a successful update, replacing any earlier argument.
            this.CommandLineArgument = UpdateChecker.CreateArgument(ModuleResponses);
        }
    }
}
