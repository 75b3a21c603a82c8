/*
 * Represents one photo, either as a local file or as a server entry. The constructor treats the
 * string as a local path when Path.GetFullPath accepts it, recording LocalPath and LocalName;
 * otherwise it passes the string to CreatePhotoFromResponse. Equals and GetHashCode both use id
 * alone. MyPhotoCollection is a plain holder for such photos.
 */
using System.Collections.Generic;

using System.IO;
using System;

namespace MyFotkiAPI {
    public class MyPhoto {
        public int id { get; set; }

        public int albumid { get; set; }

        public int userid { get; set; }

        public string name { get; set; }

        public string link { get; set; }

        public string LocalPath { get; set; }

        public string LocalName { get; set; }

        public string path { get; set; }

        public MyAlbum ParentAlbum { get; set; }

        public MyPhoto(string entry, int AlbID = -1) {
            // albumid is -1 when no album is given.
            this.albumid = AlbID;
            bool isFile = false;
            try {
                // GetFullPath only checks that the string is usable as a path, not that a file
                // exists. Any exception from it, for example on an empty string, sends the entry
                // to the response branch instead.
                Path.GetFullPath(entry);
                isFile = true;
            } catch (Exception) {
                isFile = false;
            }
            if (isFile) {
                this.LocalPath = entry;
                this.LocalName = Path.GetFileName(entry);
                return;
            }
            this.CreatePhotoFromResponse(entry);
        }

        public void CreatePhotoFromResponse(string entry) {
            entry = "<feed>" + entry + "</feed>";
            
        }

        public override bool Equals(object obj) {
            if (obj == null)
                return false;

            MyPhoto photoObj = obj as MyPhoto;
            if (photoObj == null)
                return false;
            else
                return id == photoObj.id && this.id == photoObj.id;
        }

        /// <summary>
        /// Matches Equals: photos with equal ids get equal hashes.
        /// </summary>
        public override int GetHashCode() {
            return id.GetHashCode();
        }
    }



    public class MyPhotoCollection {
        /// <summary>
        /// Stays null until assigned, because the constructor creates no list.
        /// </summary>
        public List<MyPhoto> Photos { get; set; }

        public string ID { get; set; }

        public string Author { get; set; }

        public string Title { get; set; }

        public DateTime UpdateDate { get; set; }

        public string Link { get; set; }

        public MyPhotoCollection() {
        }
    }
}
