/*
 * Builds one HttpWebRequest to the FotoBilder endpoint, with the method and X-FB-User header set
 * at construction. Callers then add X-FB headers and call Go for a plain request, or doUpload to
 * stream a body first and then read the reply. doAuth turns the stored challenge and password into
 * the crp string expected in X-FB-Auth.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Xml;
using System.Text;
namespace FBDotNet {
    class FotoBilderRequest {
        /// <summary>
        /// challenge is set only by the four-argument constructor.
        /// </summary>
        string user, password, challenge;

        /// <summary>
        /// Exposed so FBClient can set ContentLength before doUpload.
        /// </summary>
        internal HttpWebRequest req;
        // The appSettings entry "FotoBilderUrl" (App.config) can point the client at another server.
        string url = ConfigurationManager.AppSettings["FotoBilderUrl"] ?? "https://pics.livejournal.com/interface/simple";

        public enum ReqType { GET, POST, PUT }

        public FotoBilderRequest(String user, String password, ReqType t) {
            this.user = user;
            this.password = password;
            // HttpWebRequest rejects header changes once the request stream or response has been
            // requested, so every AddHeader call must come before Go or doUpload.
            req = (HttpWebRequest)WebRequest.Create(url);
            setupRequest(req, t);
        }

        public FotoBilderRequest(String user, String password, ReqType t, String chal) {
            this.user = user;
            this.password = password;
            this.challenge = chal;
            req = (HttpWebRequest)WebRequest.Create(url);
            setupRequest(req, t);
        }

        private void setupRequest(HttpWebRequest req, ReqType t) {
            req.Method = GetReqType(t);
            req.Headers.Add("X-FB-User", this.user);
        }

        internal void AddHeader(string name, string content) {
            req.Headers.Add(name, content);
        }

        /// <summary>
        /// Rebuilds the reply text one line per node read by XmlTextReader. A null XmlResolver
        /// keeps external DTDs and entities from being fetched.
        /// </summary>
        internal string Go() {
            using (WebResponse response = req.GetResponse()) {
                using (Stream stream = response.GetResponseStream()) {
                    XmlTextReader r = new XmlTextReader(stream);
                    if (r != null) {
                        r.XmlResolver = null;
                        StringBuilder sb = new StringBuilder();
                        while(r.Read())
                            sb.AppendLine(r.ReadOuterXml());
                        return sb.ToString();
                    }
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Writes the body in chunks of max(length/100, 4096) bytes, then calls Go for the reply. A
        /// 1,000,000-byte file gives 10,000-byte chunks; a 100,000-byte file gives 25 chunks, the
        /// last one 1,696 bytes.
        /// </summary>
        internal String doUpload(Byte[] data) {
            Stream requestStream;
            byte[] formData = data;
            try{
                requestStream = req.GetRequestStream();
                int interval = Math.Max(formData.Length / 100, 4096);
                int datasent = 0;
                if (OnUploadMediaProgress != null) {
                    OnUploadMediaProgress.Invoke(this, new FBUploadPhotoProgressEventArgs(0, formData.Length, 0));
                }
                int sent = 0;
                while (sent < formData.Length) {
                    int len = Math.Min(interval, formData.Length - sent);
                    datasent += len;
                    requestStream.Write(formData, sent, len);
                    if (OnUploadMediaProgress != null) {
                        OnUploadMediaProgress.Invoke(this, new FBUploadPhotoProgressEventArgs(datasent, formData.Length, len));
                    }
                    // Stepping by interval stays exact because only the final chunk is shorter
                    // than interval.
                    sent += interval;
                }
                requestStream.Close();
            }catch(Exception){
                // A failed send ends the request, so its connection is let go and the cause shown.
                req.Abort();
                throw;
            }
            return this.Go();
        }

        /// <summary>
        /// Produces "crp:" + challenge + ":" + md5hex(challenge + md5hex(password)), so the
        /// password itself is not sent.
        /// </summary>
        public String doAuth() {
            return buildResp(this.challenge, this.password);
        }

        private String buildResp(String challenge, String password) {
            String hPass = Tools.CalculateMD5Hash(password);
            String rHom = Tools.CalculateMD5Hash(challenge + hPass);
            return "crp:" + challenge + ":" + rHom;
        }

        private string GetReqType(ReqType t) {
            switch (t) {
                case ReqType.GET: return "GET";
                case ReqType.POST: return "POST";
                case ReqType.PUT: return "PUT";
                default: return "";
            }
        }

        internal delegate void UploadPhotoProgressHandler(object sender, FBUploadPhotoProgressEventArgs eventArgs);

        /// <summary>
        /// Raised by doUpload; FBClient hooks it up through UploadEventPasser.
        /// </summary>
        internal event UploadPhotoProgressHandler OnUploadMediaProgress;
    }
}
