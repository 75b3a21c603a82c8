using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace QuateVik.Storages
{
    /// <summary>
    /// Methods for working with paths.
    /// </summary>
    public static class Paths
    {
        /// <summary>
        /// Beautifies given path, no matter how many slashes or backslashes are used to seperate. 
        /// Also keeps the separator after a drive prefix at position 0:1, if one exists.
        /// </summary>
        public static string BeautifyPath(string path)
        {
            // Empty string?
            if (string.IsNullOrEmpty(path))
            {
                // Null and empty input come back unchanged rather than throwing.
                return path;
            }

            // Store our preferred separator as a string, because we'll need it.
            string seperator = Path.DirectorySeparatorChar.ToString();

            // Fetch rid of dupblicated seperators and split into small fragments.
            Regex r = new Regex(@"[/\\]", RegexOptions.IgnoreCase);
            // Each run of slashes yields empty pieces, dropped here, so "a//b\\c" becomes "a",
            // "b", "c"; a leading slash, or the two of a network share, is put back below.
            List<string> splittedPath = r.Split(path).Where(s => s != string.Empty).ToList();

            // Unsplit into one beautifull path.
            if (Path.IsPathRooted(path) && splittedPath.Count > 0 && splittedPath.First().Length > 1 && splittedPath.First()[1] == Path.VolumeSeparatorChar)
            {
                // Joining would drop the slash after the drive, so add it here.
                splittedPath[0] += seperator;

            }
            // Store the beautifull, perfect path in path variable and return it.
            string root = path.StartsWith(@"\\") ? seperator + seperator : (path[0] == '/' || path[0] == '\\') ? seperator : "";
            path = root + string.Join(seperator, splittedPath);
            // On Windows, "C:/x//y" gives "C:\x\y", and "C:" alone gives "C:\".
            return path;
        }
    }
}
