/*
 * Derives debug flags from the DevelopModeLevel setting.
 */
namespace Com.Pelvitia.Bspf.App.Util {
    public static class ApplicationUtil {
        public static bool IsDebugMode {
            get { return Properties.Settings.Default.DevelopModeLevel > 0; }
        }

        public static bool IsDebugModeSettingVisible {
            // True only for this exact level, not for any positive level.
            get { return Properties.Settings.Default.DevelopModeLevel == 420952382; }
        }
    }
}
