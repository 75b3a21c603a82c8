using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Newtonsoft.Json;

namespace MyFotkiAPI {
    /// <summary>
    /// Client of the own photo host's JSON API at apiUrl (calls apiUrl/auth, apiUrl/album, ...
    /// with the token in the query). Albums loaded by GetAlbumCollection or made by CreateMyAlbum
    /// are kept, sub-albums included, so GetAlbum finds them by path.
    /// </summary>
    public class MyHost {
        public delegate void UploadPhotoProgressHandler(object sender, UploadPhotoProgressEventArgs eventArgs);

        public event UploadPhotoProgressHandler OnUploadMediaProgress;

        private readonly string _apiUrl;
        private string _token;
        private readonly MyAlbumCollection _albums = new MyAlbumCollection();

        public MyHost(string apiUrl, string token) {
            this._apiUrl = apiUrl.TrimEnd('/');
            this._token = token;
        }

        /// <summary>
        /// True when the host accepts the token; an empty token is not sent.
        /// </summary>
        public bool isAuthorized() {
            if (String.IsNullOrEmpty(_token)) {
                return false;
            }
            try {
                Call("auth/check", "");
                return true;
            } catch (MyFotkiApiException) {
                return false;
            }
        }

        /// <summary>
        /// Signs in at the host and keeps the token it grants.
        /// </summary>
        public void Authorize() {
            var reply = JsonConvert.DeserializeObject<JsonResponse>(Call("auth", "", new Dictionary<string, object>()));
            this._token = (string)reply.response.token;
        }

        /// <summary>
        /// Loads the album at path with all its sub-albums; nothing is added when the host has no
        /// album there.
        /// </summary>
        public void GetAlbumCollection(string path) {
            string entry = Call("album", "&path=" + Uri.EscapeDataString(path ?? ""));
            if (JsonConvert.DeserializeObject<JsonAlbumListResponse>(entry).response != null) {
                AddAlbum(new MyAlbum(entry));
            }
        }

        public MyAlbum GetAlbum(string path) {
            return _albums.GetAlbum(path);
        }

        /// <summary>
        /// Creates an album named album.Name under the album with ID album.P_ID (0 is the top) and
        /// returns it as the host made it, with its ID and Path.
        /// </summary>
        public MyAlbum CreateMyAlbum(MyAlbum album) {
            var form = new Dictionary<string, object> { { "parent", album.P_ID }, { "name", album.Name } };
            MyAlbum created = new MyAlbum(Call("album/create", "", form));
            AddAlbum(created);
            return created;
        }

        /// <summary>
        /// Uploads the photo's local file into the album and fills the photo from the reply, link
        /// included. Progress comes through OnUploadMediaProgress.
        /// </summary>
        public MyPhoto UploadPhotoToAlbum(MyPhoto photo, MyAlbum album) {
            var form = new Dictionary<string, object> {
                { "album", album.ID },
                { "file", new FormUpload.FileParameter(File.ReadAllBytes(photo.LocalPath), photo.LocalName) }
            };
            FormUpload.UploadProgressHandler relay = (sender, e) => {
                if (OnUploadMediaProgress != null) {
                    OnUploadMediaProgress(this, new UploadPhotoProgressEventArgs(e.DataSent, e.DataToSend, e.DataCurrentSent));
                }
            };
            string entry;
            // FormUpload's event is static: listen only while this photo is sent.
            FormUpload.OnUploadProgress += relay;
            try {
                entry = Call("photo/upload", "", form);
            } finally {
                FormUpload.OnUploadProgress -= relay;
            }
            MyPhoto sent = JsonConvert.DeserializeObject<JsonImageListResponse>(entry).response;
            photo.id = sent.id;
            photo.albumid = sent.albumid;
            photo.userid = sent.userid;
            photo.name = sent.name;
            photo.path = sent.path;
            photo.link = sent.link;
            photo.ParentAlbum = album;
            return photo;
        }

        private void AddAlbum(MyAlbum album) {
            _albums.AddAlbum(album);
            foreach (MyAlbum child in album.Childern) {
                child.ParentAlbum = album;
                AddAlbum(child);
            }
        }

        /// <summary>
        /// GETs apiUrl/method, or POSTs the form there as multipart, and returns the reply's text.
        /// A reply whose status is not "ok" raises MyFotkiApiException, a failure on the wire
        /// MyFotkiWebException.
        /// </summary>
        private string Call(string method, string query, Dictionary<string, object> form = null) {
            var request = (HttpWebRequest)WebRequest.Create(_apiUrl + "/" + method + "?token=" + Uri.EscapeDataString(_token ?? "") + query);
            string entry;
            WebException wire = null;
            try {
                using (HttpWebResponse response = form == null ? (HttpWebResponse)request.GetResponse()
                    : FormUpload.MultipartFormDataPost(request, "MyFotkiAPI", form)) {
                    entry = new MyResponse(response.GetResponseStream()).ResponseString;
                }
            } catch (WebException ex) {
                if (ex.Response == null) {
                    throw new MyFotkiWebException(ex);
                }
                wire = ex;
                using (ex.Response) {
                    entry = new MyResponse(ex.Response.GetResponseStream()).ResponseString;
                }
            }
            JsonResponse reply;
            try {
                reply = JsonConvert.DeserializeObject<JsonResponse>(entry);
            } catch (JsonException ex) {
                // A failed reply that is not the host's JSON (a proxy's page, say) is a wire failure.
                if (wire != null) {
                    throw new MyFotkiWebException(wire);
                }
                throw new MyFotkiApiException(ex);
            }
            if (reply == null || reply.status != "ok") {
                throw new MyFotkiApiException(reply == null || reply.error == null ? entry : reply.error);
            }
            return entry;
        }
    }
}
