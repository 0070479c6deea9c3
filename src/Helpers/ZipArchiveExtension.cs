using System.IO;
using System.IO.Compression;

namespace Helpers
{
    /// <summary>
    /// Extensions of <see cref="ZipArchive"/>.
    /// </summary>
    public static class ZipArchiveExtension
    {
        /// <summary>
        /// Adds a file or a whole folder to the archive. A file becomes one entry "entryName/file"; a folder becomes one entry
        /// for every file under it, named from the folder's own name down ("entryName/folder/sub/file"). Folders get no entries
        /// of their own, so that every entry extracts as a file.
        /// </summary>
        /// <param name="archive">The archive to add to.</param>
        /// <param name="sourcePath">The file or folder to add.</param>
        /// <param name="compressionLevel">The compression of the entries.</param>
        /// <param name="entryName">The folder inside the archive to add to ("" for the archive's root).</param>
        public static void CreateEntryFromAny(this ZipArchive archive, string sourcePath, CompressionLevel compressionLevel, string entryName)
        {
            string fullSourcePath = Path.GetFullPath(sourcePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string name = CombineEntryName(entryName, Path.GetFileName(fullSourcePath));

            if (Directory.Exists(fullSourcePath))
            {
                foreach (string subPath in Directory.GetFileSystemEntries(fullSourcePath))
                {
                    archive.CreateEntryFromAny(subPath, compressionLevel, name);
                }
            }
            else
            {
                archive.CreateEntryFromFile(fullSourcePath, name, compressionLevel);
            }
        }

        private static string CombineEntryName(string entryName, string name)
        {
            if (string.IsNullOrEmpty(entryName))
            {
                return name;
            }
            return entryName.Replace('\\', '/').TrimEnd('/') + "/" + name;
        }
    }
}
