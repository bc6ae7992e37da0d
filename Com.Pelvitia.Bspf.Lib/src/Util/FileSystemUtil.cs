/*
 * Extracts zip archives into a folder, runs actions under a lock per file path, and finds an
 * unused file name in a folder. PathLocks is shared by all callers in the process and holds one
 * lock object per full path, compared without regard to case, so work on the same file from
 * different threads runs one at a time.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;

namespace Com.Pelvitia.Bspf.Lib.Util
{
    /// <summary>
    /// ファイルシステムのユーティリティ
    /// </summary>
    public static class FileSystemUtil
    {
        private static readonly ConcurrentDictionary<string, object> PathLocks = new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// zipアーカイブの全エントリを、フォルダ構成ごと展開先に上書きで展開する。
        /// </summary>
        public static void ExtractRecursiveWithOverwriting(Stream archive, DirectoryInfo root)
        {
            // leaveOpen is true, so the caller's stream stays open and remains the caller's to
            // dispose.
            using (var zip = new ZipArchive(archive, ZipArchiveMode.Read, true))
            {
                foreach (var entry in zip.Entries)
                {
                    var path = Path.Combine(root.FullName, entry.FullName);
                    // Zip entries whose names end in "/" are directories and carry no data.
                    if (entry.FullName.EndsWith("/"))
                    {
                        Directory.CreateDirectory(path);
                        continue;
                    }
                    // Parent folders are created first, because an archive may list a file without
                    // a separate entry for its folder.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    // An existing file at the path is replaced.
                    entry.ExtractToFile(path, true);
                }
            }
        }

        /// <summary>
        /// 同じパスに対する処理を排他して実行する。
        /// </summary>
        public static void LockPathAndExecute(string path, object owner, Action action)
        {
            // The full path is used as the key, so relative and absolute spellings of the same
            // file share one lock.
            lock (PathLocks.GetOrAdd(Path.GetFullPath(path), _ => new object()))
            {
                action();
            }
        }

        /// <summary>
        /// フォルダ内でまだ使われていないファイル名（name.ext、name(1).ext …）を返す。フォルダがなければ作る。
        /// </summary>
        public static FileInfo CreateTemporaryFile(DirectoryInfo dir, string name, string extension)
        {
            dir.Create();
            var file = new FileInfo(Path.Combine(dir.FullName, name + extension));
            // Example: if report.pdf and report(1).pdf exist, report(2).pdf is returned. Only a
            // FileInfo is returned; no file is created.
            for (int i = 1; file.Exists; i++)
            {
                file = new FileInfo(Path.Combine(dir.FullName, name + "(" + i + ")" + extension));
            }
            return file;
        }
    }
}
