using System;

namespace AOAuthNET
{
    public class OAuth2Token { public string access_token { get; set; } }
    public class OAuth2
    {
        public enum AccessTokenType { OAuth2Token }
        public OAuth2(string clientId, string secret, string authUrl, string tokenUrl, string redirectUrl, string display) { throw new NotImplementedException(); }
        public string Code { get; set; }
        public void GetAuthCode() { throw new NotImplementedException(); }
        public OAuth2Token GetAccessToken(AccessTokenType type) { throw new NotImplementedException(); }
    }
}
