/*
 * Keeps a server reply as text. MyResponse reads a whole stream into ResponseString.
 * XmlResponseMessage loads the stream as XML, stores its serialized form as the string and takes
 * Status from the first status element it finds.
 */
using System.IO;
using System.Net;
using System.Xml;


namespace MyFotkiAPI {
    public class MyResponse {
        protected string _responseString;
        public string ResponseString {
            get {
                return _responseString;
            }
        }


        public HttpStatusCode StatusCode { get; private set; }

        public MyResponse() { }
        
        public MyResponse(Stream responseStream) {
            // Reads with UTF-8 and byte-order-mark detection. The reader is not disposed, so
            // responseStream is not closed here.
            StreamReader sr = new StreamReader(responseStream);
            _responseString = sr.ReadToEnd();
        }
    }

    internal class XmlResponseMessage : MyResponse {
        private XmlDocument _responseXml;
        public XmlDocument ResponseXml {
            get {
                return _responseXml;
            }
        }

        public bool Status {
            get {
                return _status;
            }
        }
        /// <summary>
        /// Starts true, so a reply with no status element counts as successful.
        /// </summary>
        private bool _status=true;
        public XmlResponseMessage(Stream responseStream) {
            _responseXml = new XmlDocument();

            _responseXml.Load(responseStream);

            _responseString = _responseXml.OuterXml;

            // The descendant axis from the document node finds the first status element at any
            // depth. Status is true only for "ok" in any case: "OK" gives true, "error" gives
            // false.
            var response = _responseXml.SelectSingleNode(@"descendant::status");
            if (response != null)
                _status = string.Equals(response.InnerText, "ok", System.StringComparison.OrdinalIgnoreCase);

        }
    }
}
