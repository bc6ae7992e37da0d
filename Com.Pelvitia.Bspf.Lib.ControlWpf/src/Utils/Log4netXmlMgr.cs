/*
 * Changes the root logger level of the default log4net repository while the program runs.
 */
using log4net;
using log4net.Repository.Hierarchy;

namespace Com.Pelvitia.Bspf.Lib.ControlWpf.Utils
{
    /// <summary>
    /// log4netの設定（ログレベル）を実行中に変更する。
    /// </summary>
    public class Log4netXmlMgr
    {
        public static readonly object Instance = new Log4netXmlMgr();

        /// <summary>
        /// ルートロガーのレベルを変更する（"debug"、"info"、"warn"、"error"）。
        /// </summary>
        public void ChangeLogLevel(string level)
        {
            var hierarchy = (Hierarchy)LogManager.GetRepository();
            // The name is upper-cased before the level map lookup, so "warn" finds WARN.
            hierarchy.Root.Level = hierarchy.LevelMap[level.ToUpperInvariant()];
            // Raising the configuration-changed event lets repository listeners see the new root
            // level.
            hierarchy.RaiseConfigurationChanged(System.EventArgs.Empty);
        }
    }
}
