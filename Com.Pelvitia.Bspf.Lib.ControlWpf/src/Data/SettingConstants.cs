/*
 * Lowercase log level names, which match the names ChangeLogLevel in Log4netXmlMgr accepts.
 */
namespace Com.Pelvitia.Bspf.Lib.Data
{
    /// <summary>
    /// 設定値の定数
    /// </summary>
    public static class SettingConstants
    {
        public const string LOGLEVEL_DEBUG = "debug";
        public const string LOGLEVEL_INFO = "info";
        public const string LOGLEVEL_WARN = "warn";
        public const string LOGLEVEL_ERROR = "error";
    }
}
