/*
 * Exposes the entry assembly's file version both as display text and as a packed number, converts
 * packed numbers back to text, and locates an updater executable under the application's parent
 * directory. The version data is read once in the static constructor. If that read fails,
 * VersionInfo stays null.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Com.Pelvitia.Bspf.Lib.Util
{
    /// <summary>
    /// システム環境からの情報源
    /// </summary>
    public static class SystemUtil
    {
        public const int MUL_MAJOR = 1000000;
        public const int MUL_MINOR = 100000;
        public const int MUL_BUILD = 10000;

        public static readonly FileVersionInfo VersionInfo;

        static SystemUtil()
        {
            try
            {
                VersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            }
            catch
            {
                System.Console.WriteLine("Failed to get version info.");
            }
        }

        public static string DisplayVersion
        {
            get
            {
                var v = VersionInfo;
                return string.Format("{0}.{1}.{2}.{3:0000}", v.FileMajorPart, v.FileMinorPart, v.FileBuildPart, v.FilePrivatePart);
            }
        }

        public static long VersionAsLong
        {
            get
            {
                var v = VersionInfo;
                return MUL_MAJOR * v.FileMajorPart + MUL_MINOR * v.FileMinorPart + MUL_BUILD * v.FileBuildPart + v.FilePrivatePart;
            }
        }

        /// <summary>
        /// 数値で表されたバージョンを文字列(1.2.3.4）に変える
        /// </summary>
        /// <param name="lv"></param>
        /// <param name="withPrivate"></param>
        /// <returns></returns>
        public static string GetVersionString(long lv, bool withPrivate = true)
        {
            // Reverses VersionAsLong: 1230004 gives major 1 with remainder 230004, then minor 2
            // with remainder 30004, then build 3 and private part 4.
            long major = lv / MUL_MAJOR;
            long lv2 = lv - ( major * MUL_MAJOR );
            long minor = lv2 / MUL_MINOR;
            lv2 -= ( minor * MUL_MINOR );
            long build = lv2 / MUL_BUILD;
            lv2 -= ( build * MUL_BUILD );
            if(!withPrivate)
            {
                return string.Format("{0}.{1}.{2}", major, minor, build);
            }
            else
            {
                return string.Format("{0}.{1}.{2}.{3}", major, minor, build, lv2);
            }
        }

        public static FileInfo PathOfUpdateApplication
        {
            get
            {
                // Takes the parent of the executable's directory, so an entry assembly in X\bin
                // resolves to X\mpApplicationUpdator\mpApplicationUpdator.exe.
                var dir = new FileInfo(Assembly.GetEntryAssembly().Location).Directory.Parent;
                if(dir == null)
                {
                    return null;
                }

                return new FileInfo(Path.Combine(dir.FullName, "mpApplicationUpdator", "mpApplicationUpdator.exe"));
            }
        }
    }
}
