/*
 * Holds LJGallery values in an untyped ArrayList. Lookups return a default LJGallery instead of
 * null, and callers can detect that case with isEmpty, which is true when name or url is missing.
 * LJGallery compares by name so that the list can be sorted.
 */
using System;
using System.Collections;
using System.Collections.Specialized;

namespace FBDotNet {
    public class GalleryList : ArrayList {
        /// <summary>
        /// Returns the first gallery whose name matches exactly (case-sensitive), otherwise a
        /// default struct.
        /// </summary>
        public LJGallery GetByName(String name) {
            foreach (LJGallery gallery in this) {
                if(gallery.name.Equals(name))
                    return gallery;
            }
            return new LJGallery();
        }
        
        public LJGallery GetFirstGal(){
            if(this.Count > 0)
                return (LJGallery)this[0];
            return new LJGallery();
        }
    }
    
    /// <summary>
    /// Value type: each read from the ArrayList unboxes a copy, so changing a field of a returned
    /// gallery leaves the stored one unchanged.
    /// </summary>
    public struct LJGallery : IComparable {
        public string name;
        public int sortorder;
        public int id;
        public byte security;
        public string code;
        public string dategal;
        public string timeupdate;
        public string url;

        /// <summary>
        /// Reads the keys name, sortorder, id, sec, code, dategal, timeupdate and url.
        /// </summary>
        public LJGallery(NameValueCollection kvp) {
            this.name = kvp.Get("name");
            // Convert.ToInt32 turns a missing key (null) into 0.
            this.sortorder = Convert.ToInt32(kvp.Get("sortorder"));
            this.id = Convert.ToInt32(kvp.Get("id"));
            this.security = Convert.ToByte(kvp.Get("sec"));
            this.code = kvp.Get("code");
            this.dategal = kvp.Get("dategal");
            this.timeupdate = kvp.Get("timeupdate");
            this.url = kvp.Get("url");

        }
        public string Name() {
            return name;
        }
        public bool isEmpty() {
            if (String.IsNullOrEmpty(name) || String.IsNullOrEmpty(url))
                return true;
            else
                return false;
        }
        public int CompareTo(Object obj) {
            if (obj is LJGallery) {
                LJGallery temp = (LJGallery)obj;
                // Uses culture-sensitive string comparison of names.
                return name.CompareTo(temp.name);
            }
            throw new ArgumentException("object is not a Gallery");
        }
    }
}
