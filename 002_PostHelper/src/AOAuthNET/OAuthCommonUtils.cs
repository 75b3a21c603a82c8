using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace AOAuthNET
{
    /// <summary>
    /// OAuth 1.0 building blocks used by OAuth1: timestamp, nonce, RFC 3986 encoding, the signature
    /// base string, the HMAC-SHA1 signature, the Authorization header and the GET request itself.
    /// </summary>
    public static class OAuthCommonUtils
    {
        const string Unreserved = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-._~";

        /// <summary>
        /// Seconds since 1970-01-01 UTC, shifted by timeDelta.
        /// </summary>
        public static string getTimestamp(int timeDelta)
        {
            return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds + timeDelta).ToString();
        }

        public static string getNonce()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Percent-encodes every UTF-8 byte except the unreserved characters of RFC 3986.
        /// </summary>
        public static string UrlEncode(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value))
            {
                if (Unreserved.IndexOf((char)b) >= 0)
                    sb.Append((char)b);
                else
                    sb.AppendFormat("%{0:X2}", b);
            }
            return sb.ToString();
        }

        /// <summary>
        /// METHOD&amp;encoded url&amp;encoded sorted parameters. The values are taken as given (OAuth1
        /// encodes the ones that need it); a query string in url is signed as it stands there.
        /// </summary>
        public static string getBasesign(string method, string url, Dictionary<string, string> parameters)
        {
            var pairs = parameters.Select(x => new KeyValuePair<string, string>(x.Key, x.Value)).ToList();
            int query = url.IndexOf('?');
            if (query >= 0)
            {
                foreach (string part in url.Substring(query + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] kv = part.Split(new[] { '=' }, 2);
                    pairs.Add(new KeyValuePair<string, string>(kv[0], kv.Length > 1 ? kv[1] : ""));
                }
                url = url.Substring(0, query);
            }
            string normalized = string.Join("&", pairs.OrderBy(x => x.Key, StringComparer.Ordinal)
                .ThenBy(x => x.Value, StringComparer.Ordinal).Select(x => x.Key + "=" + x.Value));
            return method.ToUpperInvariant() + "&" + UrlEncode(url) + "&" + UrlEncode(normalized);
        }

        public static string getHMACSHA1(string consumerSecret, string tokenSecret, string baseSign)
        {
            string key = UrlEncode(consumerSecret) + "&" + UrlEncode(tokenSecret ?? "");
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseSign)));
        }

        /// <summary>
        /// "OAuth k="v", ..." with the oauth_ parameters only; the others travel in the URL.
        /// </summary>
        public static string getAuthHeader(Dictionary<string, string> parameters)
        {
            return "OAuth " + string.Join(", ", parameters.Where(x => x.Key.StartsWith("oauth_"))
                .Select(x => string.Format("{0}=\"{1}\"", x.Key, UrlEncode(x.Value))));
        }

        /// <summary>
        /// "?k=v&amp;..." with encoded values, to append to a URL; empty for no parameters.
        /// </summary>
        public static string getParametersString(Dictionary<string, string> parameters)
        {
            if (parameters.Count == 0)
                return string.Empty;
            return "?" + string.Join("&", parameters.Select(x => x.Key + "=" + UrlEncode(x.Value)));
        }

        /// <summary>
        /// GETs url and returns the reply's key=value pairs (when parse) and its whole body under
        /// "raw_response". An error status still returns its body; a failed connection throws
        /// WebException.
        /// </summary>
        public static Dictionary<string, string> sendGetRequest(string url, bool parse, string authHeader)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            if (!string.IsNullOrEmpty(authHeader))
                request.Headers[HttpRequestHeader.Authorization] = authHeader;

            string body;
            try
            {
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    body = reader.ReadToEnd();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                using (WebResponse response = ex.Response)
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    body = reader.ReadToEnd();
            }

            Dictionary<string, string> result = new Dictionary<string, string>();
            if (parse)
            {
                var pairs = HttpUtility.ParseQueryString(body);
                foreach (string key in pairs.AllKeys.Where(k => k != null))
                    result[key] = pairs[key];
            }
            result["raw_response"] = body;
            return result;
        }
    }
}
