/*
 * Creates a folder only when it is missing, and copies a folder's files into a destination that is
 * created on demand.
 */
using System.IO;

namespace Slider.Common.Utils
{
    public static class FileUtils
    {
        public static void CreateDirectory(string directory)
        {
            if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
        }

        /// <summary>
        /// Copies the files of source into dest, overwriting those already there; with recursive,
        /// the subfolders too.
        /// </summary>
        public static void CopyDirectory(string source, string dest, bool recursive)
        {
            var sourceDir = new DirectoryInfo(source);
            if (!sourceDir.Exists) throw new DirectoryNotFoundException("Source directory not found: " + source);

            CreateDirectory(dest);
            foreach (var file in sourceDir.GetFiles())
                file.CopyTo(Path.Combine(dest, file.Name), true);

            if (!recursive) return;
            // Each recursive call passes true, so subfolders at every depth are copied. A missing
            // source throws before any destination folder is made.
            foreach (var subDir in sourceDir.GetDirectories())
                CopyDirectory(subDir.FullName, Path.Combine(dest, subDir.Name), true);
        }
    }
}
