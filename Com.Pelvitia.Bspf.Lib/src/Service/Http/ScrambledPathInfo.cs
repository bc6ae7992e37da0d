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
        /// Guards key generation so concurrent constructors read the clock one at a time; a call
        /// in the same tick as an earlier one gets the next unused value.
        /// </summary>
        private static object LockedObject = new object();
        private static long LastId;
        private static long CreateId()
        {
            lock (LockedObject)
            {
                long id = System.DateTime.Now.Ticks;
                if (id <= LastId)
                {
                    id = LastId + 1;
                }
                LastId = id;
                return id;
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
