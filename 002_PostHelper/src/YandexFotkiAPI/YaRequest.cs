/*
 * Sends one GET or POST request, with escaped query parameters and extra headers, and keeps the
 * reply body in RespMessage for the caller to read afterwards. GET and POST both build the request
 * through CreateRequest and finish through Send, so query building and error handling are shared.
 * Send turns a WebException into a YandexFotkiWebException. When the server answered, it carries
 * the reply's text; when no reply came, it wraps the original exception. RespMessage is replaced
 * by each successful call and left as it was by a failing one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using PhotobucketNet;

namespace YandexFotkiAPI
{
    /// <summary>
    /// One request to the API; the reply's body is left in RespMessage. An error reply becomes a
    /// YandexFotkiWebException with the server's text.
    /// </summary>
    internal class YaRequest
    {
        public ResponseMessage RespMessage { get; private set; }

        /// <summary>
        /// json asks for the JSON form of the document instead of Atom.
        /// </summary>
        public void GET(string url, Dictionary<string, string> parameters, bool json, Dictionary<string, string> headers)
        {
            HttpWebRequest request = CreateRequest(url, parameters, headers);
            if (json)
                request.Accept = "application/json";
            Send(request);
        }

        /// <summary>
        /// Posts data as an Atom entry.
        /// </summary>
        public void POST(string url, string data, Dictionary<string, string> parameters, Dictionary<string, string> headers)
        {
            HttpWebRequest request = CreateRequest(url, parameters, headers);
            request.Method = "POST";
            request.ContentType = "application/atom+xml; charset=utf-8; type=entry";
            byte[] body = Encoding.UTF8.GetBytes(data);
            // ContentLength must be set before GetRequestStream opens the body. It is the UTF-8
            // byte count, not the character count, so "é" counts as 2.
            request.ContentLength = body.Length;
            // The body stream is closed here, before Send asks for the response.
            using (Stream ios = request.GetRequestStream())
                ios.Write(body, 0, body.Length);
            Send(request);
        }

        private static HttpWebRequest CreateRequest(string url, Dictionary<string, string> parameters, Dictionary<string, string> headers)
        {
            if (parameters != null)
                url += (url.Contains("?") ? "&" : "?") + string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            if (headers != null)
                foreach (var header in headers)
                    request.Headers.Add(header.Key, header.Value);
            return request;
        }

        private void Send(HttpWebRequest request)
        {
            try
            {
                // The response is disposed only after the ResponseMessage constructor has returned
                // with its stream.
                using (WebResponse response = request.GetResponse())
                    RespMessage = new ResponseMessage(response.GetResponseStream());
            }
            catch (WebException wEx)
            {
                // A WebException has no Response when no HTTP reply arrived, as when the
                // connection fails.
                if (wEx.Response == null)
                    throw new YandexFotkiWebException(wEx);
                // An HTTP error status, such as 404, still has a body. Its text becomes the
                // exception's message.
                throw new YandexFotkiWebException(new ResponseMessage(wEx.Response.GetResponseStream()).ResponseString);
            }
        }
    }
}
