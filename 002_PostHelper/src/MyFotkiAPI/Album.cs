/*
 * Models a tree of photo albums. A MyAlbum is filled from a JSON reply whose response object
 * carries the album and its Childern, and GetAlbumsList walks the tree to list paths. Paths are
 * normalized by Paths.BeautifyPath on assignment, and MyAlbumCollection.GetAlbum normalizes its
 * argument the same way before an exact comparison. Albums with the same ID are equal, which
 * AddAlbum relies on to skip duplicates.
 */
using System;
using System.Collections.Generic;
using QuateVik.Storages;
namespace MyFotkiAPI {
    public class MyAlbum {
        public int ID { get; set; }

        public int P_ID { get; set; }

        public int UserID { get; set; }

        public string Name { get; set; }

        private string _path;
        public string Path {
            get { return _path; }
            // Normalizing on every set means stored paths and lookup paths compare in the same
            // form.
            set { _path = Paths.BeautifyPath(value); }
        }

        public string Desc { get; set; }

        public int ImageCount { get; private set; }

        public List<MyAlbum> Childern { get; set; }

        public MyAlbum ParentAlbum { get; set; }

        /// <summary>
        /// With createFromPath true nothing is set and Childern stays null, so GetAlbumsList and
        /// GetChildAlbum need Childern assigned first.
        /// </summary>
        public MyAlbum(string entry, bool createFromPath = false) {
            if (!createFromPath) {
                this.Childern = new List<MyAlbum>();
                this.CreateAlbumFromResponse(entry);
            }
        }

        public MyAlbum() {
            this.Childern = new List<MyAlbum>();
        }

        /// <summary>
        /// Pre-order walk into one shared list: an album with path P and a child with path C gives
        /// [P, C].
        /// </summary>
        public List<string> GetAlbumsList(List<string> alblist = null) {
            if (alblist == null) {
                alblist = new List<string>();
            }

            alblist.Add(Path);
            foreach (MyAlbum subsub in Childern) {
                subsub.GetAlbumsList(alblist);
            }
            return alblist;
        }

        /// <summary>
        /// Searches direct children only, matching Name (not Path) with case ignored. Returns null
        /// when no child matches.
        /// </summary>
        public MyAlbum GetChildAlbum(string path) {
            foreach(MyAlbum album in this.Childern) {
                if (String.Equals(album.Name, path, StringComparison.InvariantCultureIgnoreCase)) {
                    return album;
                }
            }

            return null;
        }

        /// <summary>
        /// Expects a JSON object whose response member is shaped like MyAlbum. Json.NET builds
        /// nested child albums through the parameterless constructor.
        /// </summary>
        public void CreateAlbumFromResponse(string entry) {
            var alb_json = Newtonsoft.Json.JsonConvert.DeserializeObject<JsonAlbumListResponse>(entry);
            this.ID = alb_json.response.ID;
            this.P_ID = alb_json.response.P_ID;
            this.Path = alb_json.response.Path;
            this.Name = alb_json.response.Name;
            this.Childern = alb_json.response.Childern;
            this.Desc = alb_json.response.Desc;
   
        }

        /// <summary>
        /// Equality depends on ID alone.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null)
                return false;

            MyAlbum personObj = obj as MyAlbum;
            if (personObj == null)
                return false;
            else
                return ID == personObj.ID && this.ID == personObj.ID;
        }

        public bool Equals(MyAlbum p) {
            if (p == null)
                return false;
            else
                return ID == p.ID && this.ID == p.ID;
        }
    }

    public class MyAlbumCollection {
        private List<MyAlbum> _albums = new List<MyAlbum>();
        public List<MyAlbum> Albums {
            get {
                return this._albums;
            }
        }

        public string ID { get; set; }

        public string Author { get; set; }

        public string Title { get; set; }

        public DateTime UpdateDate { get; set; }

        public string Link { get; set; }

        public MyAlbumCollection() {
            this._albums = new List<MyAlbum>();
        }

        /// <summary>
        /// IndexOf uses Equals, so an album whose ID is already listed is not added again.
        /// </summary>
        public void AddAlbum(MyAlbum alb) {
            if (_albums.IndexOf(alb) == -1) {
                _albums.Add(alb);
            }
        }

        public void ClearList() {
            _albums.Clear();
        }

        /// <summary>
        /// Compares ordinally and case-sensitively after normalization; returns null if nothing
        /// matches.
        /// </summary>
        public MyAlbum GetAlbum(string path) {
            path = Paths.BeautifyPath(path);
            foreach (MyAlbum alb in _albums) {
                if (String.Equals(alb.Path, path)) {
                    return alb;
                }
            }

            return null;
        }
    }
}
