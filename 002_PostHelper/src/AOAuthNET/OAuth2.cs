using System;
using System.Net;
using System.Web.Script.Serialization;

namespace AOAuthNET
{
    /// <summary>
    /// The token reply of the token address (JSON); only the token itself is kept.
    /// </summary>
    public class OAuth2Token
    {
        public string access_token { get; set; }
    }

    /// <summary>
    /// OAuth 2 with an authorization code: the user signs in at the authorize address and types in
    /// the code it gives (GetAuthCode), then the code is traded for a token (GetAccessToken).
    /// </summary>
    public class OAuth2
    {
        public enum AccessTokenType { OAuth2Token }

        private string _ClientId;
        private string _Secret;
        private string _AuthUrl;
        private string _TokenUrl;
        private string _RedirectUrl;
        private string _Display;

        public OAuth2(string clientId, string secret, string authUrl, string tokenUrl, string redirectUrl, string display)
        {
            _ClientId = clientId;
            _Secret = secret;
            _AuthUrl = authUrl;
            _TokenUrl = tokenUrl;
            _RedirectUrl = redirectUrl;
            _Display = display;
        }

        /// <summary>
        /// The code typed in the sign-in dialog; empty when the user typed none.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Shows the authorize address in the sign-in dialog and keeps the code typed in there.
        /// </summary>
        public void GetAuthCode()
        {
            string url = _AuthUrl + "?response_type=code&client_id=" + Uri.EscapeDataString(_ClientId)
                + "&display=" + Uri.EscapeDataString(_Display) + "&redirect_uri=" + Uri.EscapeDataString(_RedirectUrl);
            Code = SignInDialog.Ask(url, true).Trim();
        }

        /// <summary>
        /// Trades Code for a token at the token address. An error reply throws WebException.
        /// </summary>
        public OAuth2Token GetAccessToken(AccessTokenType type)
        {
            string data = "grant_type=authorization_code&code=" + Uri.EscapeDataString(Code)
                + "&client_id=" + Uri.EscapeDataString(_ClientId) + "&client_secret=" + Uri.EscapeDataString(_Secret)
                + "&redirect_uri=" + Uri.EscapeDataString(_RedirectUrl);
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                string reply = client.UploadString(_TokenUrl, data);
                return new JavaScriptSerializer().Deserialize<OAuth2Token>(reply);
            }
        }
    }
}
