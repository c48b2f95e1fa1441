using System.IO;

namespace Ralbevel.ApplicationUtils
{
    public static class EMPath
    {
        /// <summary>
        /// Returns the path itself while no file is there, else the first free "name (n).ext"
        /// beside it.
        /// </summary>
        public static string GetUniqueFilePath(string path)
        {
            string uniquePath = path;
            for (int number = 1; File.Exists(uniquePath); number++)
            {
                uniquePath = Path.Combine(Path.GetDirectoryName(path),
                    string.Format("{0} ({1}){2}", Path.GetFileNameWithoutExtension(path), number, Path.GetExtension(path)));
            }
            return uniquePath;
        }
    }
}
