using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Helpers
{
    /// <summary>
    /// Lists folders and files.
    /// </summary>
    public static class FileAndFolderHelper
    {
        /// <summary>
        /// The folders in a folder that match the pattern; none if the folder does not exist.
        /// </summary>
        public static List<string> GetDirectories(string path, string searchPattern, SearchOption searchOption)
        {
            if (!Directory.Exists(path))
            {
                return new List<string>();
            }
            return Directory.GetDirectories(path, searchPattern, searchOption).ToList();
        }

        /// <summary>
        /// The files in a folder that match the pattern; none if the folder does not exist.
        /// </summary>
        public static List<string> GetFilesWith(string path, string searchPattern, SearchOption searchOption)
        {
            if (!Directory.Exists(path))
            {
                return new List<string>();
            }
            return Directory.GetFiles(path, searchPattern, searchOption).ToList();
        }
    }
}
