/*
 * Builds a multipart/form-data body in memory and POSTs it. MultipartFormDataPost picks a random
 * boundary, GetMultipartFormData writes each parameter as a text part or, for a FileParameter, as
 * a file part with raw bytes, and PostForm sends the whole body in chunks while raising
 * OnUploadProgress. The event is static, so every subscriber sees the progress of every upload
 * made through this class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace MyFotkiAPI {
       
    public static class FormUpload {

        public delegate void UploadProgressHandler(object sender, UploadProgressEventArgs eventArgs);

        /// <summary>
        /// Subscribers stay attached across uploads until removed. The sender argument is always
        /// null.
        /// </summary>
        public static event UploadProgressHandler OnUploadProgress;

        /// <summary>
        /// True when at least one handler is subscribed.
        /// </summary>
        public static bool isEvented() {
            if (OnUploadProgress != null) {
                return true;
            }
            return false;
        }
        
        private static readonly Encoding encoding = Encoding.UTF8;

        /// <summary>
        /// The boundary is ten dashes followed by a Guid in N format (32 hex digits). The caller
        /// receives the HttpWebResponse and owns it.
        /// </summary>
        public static HttpWebResponse MultipartFormDataPost(HttpWebRequest request, 
            string userAgent,
            Dictionary<string, object> postParameters) {

            string formDataBoundary = string.Format("----------{0:N}", Guid.NewGuid());
            string contentType = "multipart/form-data; boundary=" + formDataBoundary;

            byte[] formData = GetMultipartFormData(postParameters, formDataBoundary);

            return PostForm(request, userAgent, contentType, formData);
        }

        private static HttpWebResponse PostForm(HttpWebRequest request, 
            string userAgent, 
            string contentType, 
            byte[] formData) {

            // Checks the request before any of its properties are touched.
            if (request == null) {
                throw new NullReferenceException("request is not a http request");
            }

            // Set up the request properties.
            request.Method = "POST";
            request.ContentType = contentType;
            request.UserAgent = userAgent;
            // A CookieContainer is needed for the response's Cookies to be filled in. Because it
            // is new, no cookies from earlier requests are sent.
            request.CookieContainer = new CookieContainer();
            // Must be set before GetRequestStream and must equal the number of bytes written
            // below.
            request.ContentLength = formData.Length;

            // Send the form data to the request.
            Stream requestStream = request.GetRequestStream();

            // Same chunk rule as doUpload: 50,000 bytes gives 4,096-byte chunks, 13 writes, the
            // last one 848 bytes.
            int interval = Math.Max(formData.Length / 100, 4096);
            int datasent = 0;
            if (OnUploadProgress != null)
            {
                // The opening event reports 0 bytes sent before the first write.
                OnUploadProgress.Invoke(null, new UploadProgressEventArgs(0, formData.Length, 0));
            }
            for (int i = 0; i < formData.Length; i += interval) {
                int len = Math.Min(interval, formData.Length - i);
                datasent += len;
                requestStream.Write(formData, i, len);
                if (OnUploadProgress != null) {
                    OnUploadProgress.Invoke(null, new UploadProgressEventArgs(datasent, formData.Length, len));
                } 
            }
            requestStream.Close();
            // For an HttpWebRequest the reply is an HttpWebResponse. GetResponse throws
            // WebException on error status codes rather than returning.
            return request.GetResponse() as HttpWebResponse;
        }


        /// <summary>
        /// Each part is "--boundary", its headers, a blank line and the value. Parts are joined by
        /// CRLF, follow the dictionary's enumeration order, and end with CRLF "--boundary--" CRLF.
        /// </summary>
        private static byte[] GetMultipartFormData(Dictionary<string, object> postParameters, string boundary) {
            Stream formDataStream = new MemoryStream();
            bool needsCLRF = false;

            foreach (var param in postParameters) {
                // Add a CRLF to allow multiple parameters to be added.
                // Skip it on the first parameter, add it to subsequent parameters.
                if (needsCLRF) {
                    formDataStream.Write(encoding.GetBytes("\r\n"), 0, encoding.GetByteCount("\r\n"));
                }

                needsCLRF = true;

                if (param.Value is FileParameter) {
                    FileParameter fileToUpload = (FileParameter)param.Value;

                    // Add just the first part of this param, since we will write the file data directly to the Stream
                    string header = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\";\r\nContent-Type: {3}\r\n\r\n",
                        boundary,
                        param.Key,
                        fileToUpload.FileName ?? param.Key,
                        fileToUpload.ContentType ?? "application/octet-stream");

                    // FileName falls back to the parameter key and ContentType to
                    // application/octet-stream. The header ends with a blank line, so the file
                    // bytes that follow form the part body.
                    formDataStream.Write(encoding.GetBytes(header), 0, encoding.GetByteCount(header));
                    // Write the file data directly to the Stream, rather than serializing it to a string.

                    formDataStream.Write(fileToUpload.File, 0, fileToUpload.File.Length);
                } else {
                    // Non-file values are written through string.Format, which uses their ToString
                    // and prints null as empty.
                    string postData = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}",
                        boundary,
                        param.Key,
                        param.Value);
                    formDataStream.Write(encoding.GetBytes(postData), 0, encoding.GetByteCount(postData));
                }
            }

            // Add the end of the request.  Start with a newline
            string footer = "\r\n--" + boundary + "--\r\n";
            formDataStream.Write(encoding.GetBytes(footer), 0, encoding.GetByteCount(footer));

            // Dump the Stream into a byte[]
            formDataStream.Position = 0;
            // A MemoryStream returns all requested bytes in one Read, so a single call copies the
            // whole body.
            byte[] formData = new byte[formDataStream.Length];
            formDataStream.Read(formData, 0, formData.Length);
            formDataStream.Close();

            return formData;
        }
        /// <summary>
        /// A file's bytes plus an optional name and MIME type. Null name and type are replaced with
        /// defaults when the body is built.
        /// </summary>
        public class FileParameter {
            public byte[] File { get; set; }

            public string FileName { get; set; }

            public string ContentType { get; set; }

            public FileParameter(byte[] file) : this(file, null) {}

            public FileParameter(byte[] file, string filename) : this(file, filename, null) { }

            public FileParameter(byte[] file, string filename, string contenttype) {
                this.File = file;
                this.FileName = filename;
                this.ContentType = contenttype;
            }
        }
    }

    /// <summary>
    /// Progress snapshot passed to OnUploadProgress: bytes sent so far, total body length and last
    /// chunk size.
    /// </summary>
    public class UploadProgressEventArgs : EventArgs {
        private int _dataToSend;
        private int _dataSent;
        private int _dataCurrentSent;
        public int DataSent { 
            get {
                return _dataSent;
            } 
        }

        public int DataToSend {
            get {
                return _dataToSend;
            }
        }

        public int DataCurrentSent {
            get {
                return _dataCurrentSent;
            }
        }

        public UploadProgressEventArgs(int dataSent, int dataToSend, int datacurrentsend) {
            _dataToSend = dataToSend;
            _dataSent = dataSent;
            _dataCurrentSent = datacurrentsend;
        }
    }
}
