using System;
using System.Collections.Generic;

namespace YandexFotkiAPI
{
    /// <summary>
    /// Albums holds the top-level albums; nested ones are reached through ChildAlbums.
    /// </summary>
    public class YaAlbumCollection
    {
        public List<YaAlbum> Albums { get; set; }

        /// <summary>
        /// Searches the whole tree, parents before their children, for the first album with this
        /// title; null when there is none.
        /// </summary>
        public YaAlbum GetAlbum(string name)
        {
            return FindAlbum(Albums, name);
        }

        private static YaAlbum FindAlbum(List<YaAlbum> albums, string name)
        {
            foreach (var album in albums)
            {
                if (album.Title == name)
                    return album;
                var child = FindAlbum(album.ChildAlbums, name);
                if (child != null)
                    return child;
            }
            return null;
        }
    }
}
