/*
 * Wraps an HTTP response body. The base class reads the whole stream into a string, while the XML
 * subclass parses the stream as an XmlDocument, exposes its OuterXml as that string and adds a
 * success flag.
 */
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace PhotobucketNet
{
    class ResponseMessage
    {
        protected string _responseString;

        public string ResponseString
        {
            get { return _responseString; }
        }

        public ResponseMessage()
        { }

        public ResponseMessage(Stream responseStream)
        {
            StreamReader sr = new StreamReader(responseStream);
            _responseString = sr.ReadToEnd();
        }
    }

    class XmlResponseMessage : ResponseMessage
    {
        
        private XmlDocument _responseXml;
        public XmlDocument ResponseXml
        {
            get { return _responseXml; }
        }
        public bool Status { get { return _status; } }
        private bool _status = true;
        public XmlResponseMessage(Stream responseStream)
        {
            //read response
            Stopwatch readingWatch = new Stopwatch();
            _responseXml = new XmlDocument();
            readingWatch.Start();
            // XmlDocument.Load throws XmlException on a body that is not well-formed XML, so no
            // object is built.
            _responseXml.Load(responseStream);

            readingWatch.Stop();

            _responseString = _responseXml.OuterXml;
            XmlNode node = _responseXml.SelectSingleNode("descendant::status");
            // True only when the first descendant element named status exists and its text is
            // exactly OK.
            _status = node != null && node.InnerText == "OK";
        }
    }
}
