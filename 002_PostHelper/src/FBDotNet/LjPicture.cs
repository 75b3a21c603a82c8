/*
 * Describes a local picture for upload. The constructor records the full path, the file name and
 * the size read from disk, and leaves id at -1 and url empty until they are set. Pictures compare
 * by file name.
 */
using System;
using System.IO;

namespace FBDotNet {
    public struct LjPicture : IComparable {
        public string name;
        public long size;
        public int id;
        public string path;
        public string url;

        public LjPicture(string Filepath) {
            this.path = Path.GetFullPath(Filepath);
            this.name = Path.GetFileName(Filepath);
            // FileInfo.Length throws FileNotFoundException for a missing file, so construction
            // requires an existing file.
            System.IO.FileInfo info = new System.IO.FileInfo(Filepath);
            this.size = info.Length;
            id = -1;
            this.url = String.Empty;
        }

        public string Name() {
            return this.name;
        }
        /// <summary>
        /// A freshly built picture counts as empty because url starts empty. It stops being empty
        /// only once a url is assigned and the size is non-zero.
        /// </summary>
        public bool isEmpty() {
            if (String.IsNullOrEmpty(name) || String.IsNullOrEmpty(url) || size == 0)
                return true;
            else
                return false;
        }
        public int CompareTo(Object obj) {
            if (obj is LjPicture) {
                LjPicture temp = (LjPicture)obj;
                return name.CompareTo(temp.name);
            }
            throw new ArgumentException("object is not a LjPicture");
        }
    }
}
