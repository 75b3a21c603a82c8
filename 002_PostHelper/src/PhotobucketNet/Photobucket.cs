using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using AOAuthNET;

namespace PhotobucketNet
{
    /// <summary>
    /// Photobucket API client: OAuth 1.0 sign-in (login token, sign-in page, user token), then
    /// signed calls for the user's albums.
    /// </summary>
    public class Photobucket
    {
        const string ApiUrl = "http://api.photobucket.com";
        const string LoginUrl = "http://photobucket.com/apilogin/login";

        private readonly string _apiKey;
        private readonly string _apiSecret;
        private OAuth1 _oauth;
        private UserToken _userToken;

        public Photobucket(string apiKey, string apiSecret)
        {
            _apiKey = apiKey;
            _apiSecret = apiSecret;
        }

        /// <summary>
        /// The signed-in user; null before RequestUserToken and after LaunchUserLogout.
        /// </summary>
        public UserToken UserToken
        {
            get { return _userToken; }
        }

        /// <summary>
        /// Gets a login token and shows the sign-in address until the user confirms signing in.
        /// Returns at once while a user is signed in.
        /// </summary>
        public void LaunchUserLogin()
        {
            if (_userToken != null)
                return;
            _oauth = new OAuth1(_apiKey, _apiSecret, string.Empty);
            Dictionary<string, string> reply = Send(() => _oauth.GetAuthToken(ApiUrl + "/login/request", OAuth1.AuthType.AuthHeader));
            if (!reply.ContainsKey(OAuth1.OAUTH_AUTH_TOKEN_PARAM))
                Check(reply["raw_response"]);
            SignInDialog.Ask(LoginUrl + "?oauth_token=" + OAuthCommonUtils.UrlEncode(_oauth.Token), false);
        }

        /// <summary>
        /// Exchanges the login token for the user's token and name.
        /// </summary>
        public void RequestUserToken()
        {
            if (_userToken != null)
                return;
            Dictionary<string, string> reply = Send(() => _oauth.GetAccessToken(ApiUrl + "/login/access", OAuth1.AuthType.AuthHeader));
            if (!reply.ContainsKey("username"))
                Check(reply["raw_response"]);
            _userToken = new UserToken { Username = reply["username"] };
        }

        public void LaunchUserLogout()
        {
            _userToken = null;
            _oauth = null;
        }

        /// <summary>
        /// The user's top album, with every picture of its album tree in MediaList.
        /// </summary>
        public Album BaseAlbum
        {
            get
            {
                string url = ApiUrl + "/album/" + OAuthCommonUtils.UrlEncode(_userToken.Username) + "?recurse=true";
                XmlResponseMessage reply = Check(Send(() => _oauth.SendRequest(url, OAuth1.AuthType.AuthHeader)));
                return new Album(reply.ResponseXml.SelectSingleNode("descendant::album"));
            }
        }

        private static T Send<T>(Func<T> request)
        {
            try
            {
                return request();
            }
            catch (WebException ex)
            {
                throw new PhotobucketWebException { ResponseMessage = ex.Message };
            }
        }

        /// <summary>
        /// Reads an XML reply; a status other than OK becomes a PhotobucketApiException.
        /// </summary>
        private static XmlResponseMessage Check(string raw)
        {
            XmlResponseMessage reply = new XmlResponseMessage(new MemoryStream(Encoding.UTF8.GetBytes(raw)));
            if (!reply.Status)
                throw new PhotobucketApiException
                {
                    ErrorCode = int.Parse(reply.ResponseXml.SelectSingleNode("descendant::code").InnerText),
                    ResponseMessage = reply.ResponseXml.SelectSingleNode("descendant::message").InnerText
                };
            return reply;
        }
    }

    public class UserToken
    {
        public string Username { get; set; }
    }
}
