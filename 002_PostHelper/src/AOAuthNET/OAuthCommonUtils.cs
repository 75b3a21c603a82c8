using System;
using System.Collections.Generic;

namespace AOAuthNET
{
    public static class OAuthCommonUtils
    {
        public static string getTimestamp(int timeDelta) { throw new NotImplementedException(); }
        public static string getNonce() { throw new NotImplementedException(); }
        public static string UrlEncode(string value) { throw new NotImplementedException(); }
        public static string getBasesign(string method, string url, Dictionary<string, string> parameters) { throw new NotImplementedException(); }
        public static string getHMACSHA1(string consumerSecret, string tokenSecret, string baseSign) { throw new NotImplementedException(); }
        public static string getAuthHeader(Dictionary<string, string> parameters) { throw new NotImplementedException(); }
        public static string getParametersString(Dictionary<string, string> parameters) { throw new NotImplementedException(); }
        public static Dictionary<string, string> sendGetRequest(string url, bool parse, string authHeader) { throw new NotImplementedException(); }
    }
}
