using System;
using System.IO;

namespace Com.Pelvitia.Bspf.Lib.Service.Http
{
    /// <summary>
    /// Maps an identify key to an actual file system entry
    /// </summary>
    public class ScrambledPathInfo
    {
        /// <summary>
        /// Guards key generation so concurrent constructors read the clock one at a time; two calls
        /// in the same tick still yield the same key.
        /// </summary>
        private static object LockedObject = new object();
        private static long CreateId()
        {
            lock (LockedObject)
            {
                return System.DateTime.Now.Ticks;
            }
        }

        public ScrambledPathInfo(FileSystemInfo f, string key = null)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                // The "a" prefix keeps a generated key from being all digits, e.g. ticks
                // 638000000000000000 give "a638000000000000000".
                key = "a" + CreateId();
            }
            this.Key = key;
            this.File = f;
        }

        /// <summary>
        /// Identify key
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// Actual file system entry (under Document Root)
        /// </summary>
        public FileSystemInfo File { get; set; }

        /// <summary>
        /// File System Information
        /// </summary>
        public Cms.IContentFileSystem FileSystem { get; set; }
    }
}
