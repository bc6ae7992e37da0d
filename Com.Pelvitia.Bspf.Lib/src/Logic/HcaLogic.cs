/*
 * Packs a folder tree into a zip archive at hcaPath, naming each entry by its path relative to the
 * root, and checks that a folder has an index.html at its root.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace Com.Pelvitia.Bspf.Lib.Logic
{
    public class HcaLogic 
    {
        public static async Task CreateHcaFromFolder(DirectoryInfo root, string hcaPath)
        {
            await Task.Run(() => {
                // FileMode.Create overwrites any existing file at hcaPath.
                using (var zipStream = new FileStream(hcaPath, FileMode.Create))
                using (var zip = new ZipArchive(zipStream, System.IO.Compression.ZipArchiveMode.Create))
                {
                    CreateEntryRecursive(zip, root, root);
                }
            });
            
        }

        public static void CreateEntryRecursive(ZipArchive zip, DirectoryInfo rootDir, DirectoryInfo curDir)
        {
            var files = curDir.GetFiles();
            foreach (var file in files)
            {
                // The root path is trimmed of trailing separators and one is added for the
                // separator itself, so root "C:\app\" (length 6 after trimming) and file
                // "C:\app\css\a.css" give entry "css\a.css".
                var entryName = file.FullName.Substring(rootDir.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length+1);
                zip.CreateEntryFromFile(file.FullName, entryName);
            }
            // Files of a folder are added before its subfolders are walked.
            var dirs = curDir.GetDirectories();
            foreach (var dir in dirs)
            {
                CreateEntryRecursive(zip, rootDir, dir);
                
            }
        }

        public static void ValidateHca(DirectoryInfo root)
        {
            if (File.Exists( Path.Combine(root.FullName,  "index.html")) == false)
            {
                throw new Exception("'index.html' dose not exist in the root directory '" + root.FullName + "'.");
            }
        }

    }
}
