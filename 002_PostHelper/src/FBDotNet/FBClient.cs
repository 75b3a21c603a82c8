/*
 * Wraps the FotoBilder simple interface. Each public call builds a FotoBilderRequest, adds
 * X-FB-Mode headers, sends it, passes the reply text through CheckResult and then parses gallery
 * or image data out of the XML. Authenticated calls take a one-time challenge from the Challenges
 * pool through GetChallenge, which refills the pool from the server when it is empty; a call such
 * as GetGalleries then costs an extra round trip. Upload reads the picture file, sends its MD5 and
 * length as headers, streams the bytes and relays progress to UploadProgressEvent subscribers.
 * Error elements in a reply become LJException throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Xml;
using PostHelper.Services.LJ_Pics;

namespace FBDotNet {
    public class FBClient {

        /// <summary>
        /// Credentials for every request. The password goes into FotoBilderRequest only so that
        /// doAuth can derive the challenge response from it.
        /// </summary>
        private String user, password;

        /// <summary>
        /// Pool of unused challenge strings from GetChallenges replies. GetChallenge removes each
        /// one as it hands it out, so no challenge string is used twice.
        /// </summary>
        private List<String> Challenges;

        public FBClient(String user, String password) {
            this.user = user;
            this.password = password;
            Challenges = new List<string>();
        }

        /// <summary>
        /// Takes the last pooled challenge. On an empty pool it fetches a new one and recurses,
        /// retrying until the pool holds at least one entry.
        /// </summary>
        private String GetChallenge() {
            String chal = String.Empty;
            if (Challenges.Count > 0) {
                chal = Enumerable.Last<string>(Challenges);
                Challenges.Remove(chal);
            } else {
                GetNewChallenges();
                chal = GetChallenge();
            }
            return chal;
        }

        /// <summary>
        /// Asks for number challenges with no X-FB-Auth header and appends them to the pool.
        /// CheckResult throws before anything is added if the reply holds an Error element.
        /// </summary>
        public void GetNewChallenges(int number = 1) {
            FotoBilderRequest request = new FotoBilderRequest(user, password, FotoBilderRequest.ReqType.GET);
            request.AddHeader("X-FB-Mode", "GetChallenges");
            request.AddHeader("X-FB-GetChallenges.Qty", number.ToString());
            string resp = request.Go();
            CheckResult(resp);
            Challenges.AddRange(GetChallengesFromResponse(resp));
        }

        public void Login() {
        }

        public GalleryList GetGalleries() {
            GalleryList Galleries = new GalleryList();
            FotoBilderRequest request = new FotoBilderRequest(user, password, FotoBilderRequest.ReqType.GET, GetChallenge());
            request.AddHeader("X-FB-Mode", "GetGals");
            // The auth header is built from the challenge handed to the constructor, so
            // GetChallenge must run before doAuth. That challenge is used up by this one request.
            request.AddHeader("X-FB-Auth", request.doAuth());
            String resp = request.Go();
            CheckResult(resp);
            GalleryList Gals = GetGals(resp);
            // Sort calls LJGallery.CompareTo, so the galleries come back ordered by name.
            Gals.Sort();
            return Gals;
        }

        /// <summary>
        /// Creates one gallery and returns the first Gallery element of the reply, or a default
        /// LJGallery if there is none. The name is percent-escaped so it can travel as a header
        /// value.
        /// </summary>
        public LJGallery CreateGal(String name) {
            FotoBilderRequest request = new FotoBilderRequest(user, password, FotoBilderRequest.ReqType.GET, GetChallenge());
            request.AddHeader("X-FB-Mode", "CreateGals");
            request.AddHeader("X-FB-Auth", request.doAuth());
            request.AddHeader("X-FB-CreateGals.Gallery._size", 1.ToString());
            request.AddHeader("X-FB-CreateGals.Gallery.0.GalName", Uri.EscapeDataString(name));
            String resp = request.Go();
            CheckResult(resp);
            return GetCreateGalsFromResp(resp).GetFirstGal();
        }

        /// <summary>
        /// Collects the text of each Challenge element in reply order.
        /// </summary>
        private List<string> GetChallengesFromResponse(string xml) {
            List<string> clist = new List<string>();
            XmlDocument d = new XmlDocument();
            d.LoadXml(xml);
            XmlNodeList nodes = d.SelectNodes(@"/FBResponse/GetChallengesResponse/Challenge");
            foreach (XmlNode node in nodes) {
                clist.Add(node.InnerText);
            }
            return clist;
        }

        /// <summary>
        /// Reads each created Gallery with case-insensitive regexes over its inner XML rather than
        /// through child nodes. An absent GalName or GalURL tag leaves that field as an empty
        /// string.
        /// </summary>
        internal GalleryList GetCreateGalsFromResp(string resp) {
            GalleryList Gals = new GalleryList();
            XmlDocument d = new XmlDocument();
            d.LoadXml(resp);
            
            XmlNodeList nodes = d.SelectNodes(@"/FBResponse/CreateGalsResponse/Gallery");
            foreach (XmlNode node in nodes) {
                LJGallery Gal = new LJGallery();
                try {
                    Gal.name = Regex.Match(node.InnerXml,"<GalName>(?<GalName>.*)</GalName>",RegexOptions.IgnoreCase).Groups["GalName"].Value;
                    Gal.url = Regex.Match(node.InnerXml, "<GalURL>(?<GalURL>.*)</GalURL>", RegexOptions.IgnoreCase).Groups["GalURL"].Value;
                    Gal.id = Convert.ToInt32(Regex.Match(node.InnerXml, "<GalID>(?<GalID>.*)</GalID>", RegexOptions.IgnoreCase).Groups["GalID"].Value);
                } catch (ArgumentException) { }
                Gals.Add(Gal);
            }
            return Gals;
        }

        /// <summary>
        /// Returns the text of the URL element in the upload reply. A failed match yields an empty
        /// group value, so a reply with no URL gives an empty string.
        /// </summary>
        internal String GetImageUrlFromResp(String resp) {
            String URL;
            try {
                URL = Regex.Match(resp, "<URL>(?<URL>.*)</URL>", RegexOptions.IgnoreCase).Groups["URL"].Value;
            } catch (ArgumentException) {
                return "";
            }
            return URL;
        }

        /// <summary>
        /// Takes id and sortorder from the attributes of each Gal element, then hands its inner XML
        /// to ParseGallery to fill in the child-element fields.
        /// </summary>
        internal GalleryList GetGals(String resp) {
            GalleryList GalSet = new GalleryList();
            XmlDocument d = new XmlDocument();
            d.LoadXml(resp);
            XmlNodeList nodes = d.SelectNodes(@"/FBResponse/GetGalsResponse/Gal");
            foreach (XmlNode node in nodes) {
                LJGallery Gal = new LJGallery();
                Gal.id = Convert.ToInt32(node.Attributes["id"].Value);
                Gal.sortorder = Convert.ToInt32(node.Attributes["sortorder"].Value);
                String xml = node.InnerXml;
                ParseGallery(ref Gal, ref xml);
                GalSet.Add(Gal);
            }
            return GalSet;
        }

        /// <summary>
        /// Wraps the sibling elements in a root element so they parse as one document, then copies
        /// Date, TimeUpdate, Sec, Name and URL into the gallery. Sec must parse as a byte (0 to
        /// 255). Gal is a struct, so it is passed by ref to fill the caller's copy.
        /// </summary>
        internal void ParseGallery(ref LJGallery Gal, ref String xml) {
            xml = "<root>" + xml + "</root>";
            XmlDocument d = new XmlDocument();
            d.LoadXml(xml);
            XmlNode date = d.SelectSingleNode("/root/Date");
            XmlNode sec = d.SelectSingleNode("/root/Sec");
            XmlNode timeupdate = d.SelectSingleNode("/root/TimeUpdate");
            XmlNode url = d.SelectSingleNode("/root/URL");
            XmlNode name = d.SelectSingleNode("/root/Name");
            Gal.dategal = date.InnerText;
            Gal.timeupdate = timeupdate.InnerText;
            Gal.security = Convert.ToByte(sec.InnerText);
            Gal.name = name.InnerText;
            Gal.url = url.InnerText;
        }

        /// <summary>
        /// Raised during Upload with this client as sender: once before the first chunk and again
        /// after each chunk.
        /// </summary>
        public event UploadProgressHandler UploadProgressEvent;

        public delegate void UploadProgressHandler(Object req, FBUploadPhotoProgressEventArgs args);

        /// <summary>
        /// Re-raises the internal request's progress with the client as sender, so subscribers only
        /// see FBClient.
        /// </summary>
        private void UploadEventPasser(Object driver, FBUploadPhotoProgressEventArgs args) {
            if (this.UploadProgressEvent != null)
                UploadProgressEvent(this, args);
        }

        /// <summary>
        /// Returns the image URL from the reply. ContentLength is set before doUpload opens the
        /// request stream. A galId of 0 sends no gallery headers.
        /// </summary>
        public String Upload(int galId, LjPicture lj_p) {
            FotoBilderRequest request = new FotoBilderRequest(user, password, FotoBilderRequest.ReqType.PUT, GetChallenge());
            byte[] data = null;
            // Subscribed before doUpload runs, so the opening 0-byte event reaches subscribers.
            request.OnUploadMediaProgress += this.UploadEventPasser;
            data = File.ReadAllBytes(lj_p.path);
            // Lowercase 32-character hex MD5 of the file bytes. The same value goes into both the
            // verifier and the MD5 header.
            string md5 = Tools.Md5Hex(data);
            request.AddHeader("X-FB-Mode", "UploadPic");
            request.AddHeader("X-FB-Auth", request.doAuth());
            request.AddHeader("X-FB-AuthVerifier", "md5=" + md5 + "&mode=UploadPic");
            request.AddHeader("X-FB-UploadPic.MD5", md5);
            request.AddHeader("X-FB-UploadPic.ImageLength", data.Length.ToString());
            request.AddHeader("X-FB-UploadPic.Meta.Filename", lj_p.name);
            request.req.ContentLength = data.Length;
            if(galId != 0){
                request.AddHeader("X-FB-UploadPic.Gallery._size", "1");
                request.AddHeader("X-FB-UploadPic.Gallery.0.GalID", galId.ToString());
            }
            string resp = request.doUpload(data);
            CheckResult(resp);
            return GetImageUrlFromResp(resp);
        }

        private string getMagic(FileStream inputStream) {
            byte[] magic = new byte[10];
            StringBuilder str = new StringBuilder(20);
            inputStream.Seek(0, SeekOrigin.Begin);
            inputStream.Read(magic, 0, 10);
            for (int i = 0; i < 10; i++) {
                str.Append(String.Format("{0:x2}", magic[i]));
            }
            inputStream.Seek(0, SeekOrigin.Begin);
            return str.ToString();
        }

        /// <summary>
        /// Finds the first Error element whose code attribute is in single or double quotes and
        /// throws LJException with its text and code. For example, &lt;Error code="201"&gt;Bad
        /// auth&lt;/Error&gt; gives message "Bad auth" and code 201. The lazy .*? stops at the
        /// first closing tag.
        /// </summary>
        private static void CheckResult(string xml)
        {
            Regex _ErrorRegex = new Regex("<Error code=[\"'](\\d+)[\"']>(.*?)</Error>", RegexOptions.Compiled);

            Match m = _ErrorRegex.Match(xml);
            if (m.Success)
            {
                throw new LJException(m.Groups[2].Value, int.Parse(m.Groups[1].Value));
            }
        }

        public override string ToString() {
            return "fb://" + user + '@';
        }
    }
}
