using System;
using System.Linq;

namespace UriCombine
{
    public static class UriHelp
    {
        /// <summary>
        /// Joins the parts below the address with single slashes; a part may hold several folders
        /// split by either slash kind, e.g. (http://host/pics/, "a\b", "c.jpg") gives
        /// "http://host/pics/a/b/c.jpg".
        /// </summary>
        public static string Combine(Uri uri, params string[] parts)
        {
            var names = parts.SelectMany(p => (p ?? "").Split('/', '\\')).Where(s => s.Length > 0);
            return new Uri(uri.AbsoluteUri.TrimEnd('/') + "/" + string.Join("/", names)).AbsoluteUri;
        }
    }
}
