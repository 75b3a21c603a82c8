/*
 * Implements the client side of a three-step OAuth 1.0 exchange signed with HMAC-SHA1, plus signed
 * GET calls once access is granted. Each request method builds a dictionary of oauth_* parameters
 * with a fresh timestamp and nonce, hands it to OAuthCommonUtils for the base string and
 * signature, then sends it either on the query string or in an Authorization header, depending on
 * AuthType. The instance fields carry state between calls: GetAuthToken and GetAccessToken
 * overwrite Token and TokenSecret from the server response, GoToAuth reads Token, and every
 * signature uses TokenSecret. The usual sequence is therefore GetAuthToken, GoToAuth, setting
 * Verifier, GetAccessToken, then SendRequest.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace AOAuthNET
{
    public class OAuth1
    {
        /// <summary>
        /// Selects where the signed oauth_* parameters travel: appended to the URL by
        /// getParametersString, or built into a header by getAuthHeader.
        /// </summary>
        public enum AuthType
        {
            UrlParams = 0,
            AuthHeader = 1
        }

        public const string SING_METHOD = "HMAC-SHA1";
        public const string OAUTH_VERSION = "1.0";
        public const string TIMESTAMP_PARAM = "oauth_timestamp";
        public const string OAUTH_NONCE_PARAM = "oauth_nonce";
        public const string SIGN_METHOD_PARAM = "oauth_signature_method";
        public const string OAUTH_VERSION_PARAM = "oauth_version";
        public const string OAUTH_CONSUMER_KEY_PARAM = "oauth_consumer_key";
        public const string OAUTH_SIGN_PARAM = "oauth_signature";
        public const string OAUTH_CALLBACK_PARAM = "oauth_callback";
        public const string OAUTH_AUTH_TOKEN_PARAM = "oauth_token";
        public const string OAUTH_AUTH_TOKEN_SECRET_PARAM = "oauth_token_secret";
        public const string OAUTH_CALLBACK_CONFIRMED_PARAM = "oauth_callback_confirmed";
        public const string OAUTH_VERIFIER_PARAM = "oauth_verifier";

        public const string OAUTH_REQUEST_URL = "";
        public const string OAUTH_AUTHORIZE_URL = "";
        public const string OAUTH_ACCESS_URL = "";

        /// <summary>
        /// Offset passed to getTimestamp on every signed call; none of the shown methods changes
        /// it.
        /// </summary>
        private int _TimeDelta;

        private string _ConsumerKey = string.Empty;
        private string _ConsumerSecret = string.Empty;
        private string _CallbackUrl = string.Empty;

        /// <summary>
        /// Token and TokenSecret are replaced by whatever the server returns, and TokenSecret is
        /// the second key passed to getHMACSHA1 for each signature.
        /// </summary>
        private string _Token = string.Empty;
        private string _TokenSecret = string.Empty;
        private string _Verifier = string.Empty;

        public OAuth1()
        {
        }

        public OAuth1(string ConsumerKey, string ConsumerSecret, string CallbackUrl)
        {
            _ConsumerKey = ConsumerKey;
            _ConsumerSecret = ConsumerSecret;
            _CallbackUrl = CallbackUrl;
        }

        /// <summary>
        /// Restores an exchange already under way, so GetAccessToken or SendRequest can run without
        /// calling GetAuthToken first.
        /// </summary>
        public OAuth1(string ConsumerKey, string ConsumerSecret, string CallbackUrl,
                      string Token, string TokenSecret, string Verifier) : this(ConsumerKey, ConsumerSecret, CallbackUrl)
        {
            _Token = Token;
            _TokenSecret = TokenSecret;
            _Verifier = Verifier;
        }

        public int TimeDelta
        {
            get { return _TimeDelta; }
            set { _TimeDelta = value; }
        }

        public string ConsumerKey
        {
            get { return _ConsumerKey; }
            set { _ConsumerKey = value; }
        }

        public string ConsumerSecret
        {
            get { return _ConsumerSecret; }
            set { _ConsumerSecret = value; }
        }

        public string CallbaclUrl
        {
            get { return _CallbackUrl; }
            set { _CallbackUrl = value; }
        }

        public string Token
        {
            get { return _Token; }
            set { _Token = value; }
        }

        public string TokenSecret
        {
            get { return _TokenSecret; }
            set { _TokenSecret = value; }
        }

        public string Verifier
        {
            get { return _Verifier; }
            set { _Verifier = value; }
        }

        /// <summary>
        /// Gets a token
        /// request_url url to request a token
        /// </summary>
        public Dictionary<string, string> GetAuthToken(string request_url, AuthType atype)
        {
            return GetAuthToken(request_url, null, atype);
        }

        /// <summary>
        /// Gets a token from
        /// request_url with additional parameters.
        /// </summary>
        public Dictionary<string, string> GetAuthToken(string request_url, Dictionary<string, string> addiotionalParameters, AuthType atype)
        {
            string timestamp = OAuthCommonUtils.getTimestamp(_TimeDelta);
            string nonce = OAuthCommonUtils.getNonce();

            Dictionary<string, string> Params = new Dictionary<string, string>();
            Params.Add(OAUTH_CONSUMER_KEY_PARAM, _ConsumerKey);
            Params.Add(OAUTH_NONCE_PARAM, nonce);
            Params.Add(OAUTH_VERSION_PARAM, OAUTH_VERSION);
            Params.Add(SIGN_METHOD_PARAM, SING_METHOD);
            Params.Add(TIMESTAMP_PARAM, timestamp);
            // The callback enters the signature base URL-encoded and is replaced by the raw value
            // after signing, so the signature covers the encoded form while the dictionary sent
            // holds the original.
            Params.Add(OAUTH_CALLBACK_PARAM, OAuthCommonUtils.UrlEncode(_CallbackUrl));

            // Dictionary.Add throws ArgumentException if an extra parameter reuses a key already
            // present, such as oauth_nonce or oauth_callback.
            if (addiotionalParameters != null)
                foreach (var keyValue in addiotionalParameters)
                    Params.Add(keyValue.Key, OAuthCommonUtils.UrlEncode(keyValue.Value));

            string baseSign = OAuthCommonUtils.getBasesign("GET", request_url, Params);

            // Signed with whatever TokenSecret the instance holds at this point.
            string signature = OAuthCommonUtils.getHMACSHA1(_ConsumerSecret, _TokenSecret, baseSign);

            Params[OAUTH_CALLBACK_PARAM] = _CallbackUrl;
            Params.Add(OAUTH_SIGN_PARAM, signature);

            // Puts the unencoded extra values back for the outgoing request, in the same way as
            // the callback above.
            if (addiotionalParameters != null)
            {
                foreach (var keyValue in addiotionalParameters)
                {
                    Params[keyValue.Key] = keyValue.Value;
                }
            }
            string paramsToSend = string.Empty;
            string oauthHeader = string.Empty;

            // In header mode the oauth_* values go in the header and only the extra parameters are
            // put on the URL; in URL mode every parameter, the signature included, goes on the
            // URL.
            if (atype == AuthType.AuthHeader)
            {
                oauthHeader = OAuthCommonUtils.getAuthHeader(Params);
                if (addiotionalParameters != null)
                    paramsToSend = OAuthCommonUtils.getParametersString(addiotionalParameters);
            }
            else
                paramsToSend = OAuthCommonUtils.getParametersString(Params);

            // Any token and secret in the response replace the stored ones, so a later GoToAuth or
            // GetAccessToken works with this request token.
            Dictionary<string, string> response = OAuthCommonUtils.sendGetRequest(request_url + paramsToSend, true, oauthHeader);

            if (response.ContainsKey(OAUTH_AUTH_TOKEN_PARAM))
                _Token = response[OAUTH_AUTH_TOKEN_PARAM];

            if (response.ContainsKey(OAUTH_AUTH_TOKEN_SECRET_PARAM))
                _TokenSecret = response[OAUTH_AUTH_TOKEN_SECRET_PARAM];

            return response;
        }

        /// <summary>
        /// Uses the token stored by the last GetAuthToken, or the one set directly.
        /// </summary>
        public void GoToAuth(string oauthorize_url)
        {
            GoToAuth(oauthorize_url, _Token, null);

        }
        public void GoToAuth(string oauthorize_url, Dictionary<string, string> additionalParemeters)
        {
            GoToAuth(oauthorize_url, _Token, additionalParemeters);
        }



        /// <summary>
        /// Redirect the user to the authorize url.
        /// </summary>
        public void GoToAuth(string oauthorize_url, string oauth_token, Dictionary<string, string> additionalParemeters)
        {
            string urlParams = string.Empty;

            // Extra values are URL-encoded, but keys and the token are inserted as given: with
            // token abc and one pair lang=en, the target becomes
            // oauthorize_url?oauth_token=abc&lang=en.
            if (additionalParemeters != null)
            {
                // Response.Redirect with false does not end the response, and it needs
                // HttpContext.Current, so this only runs inside an ASP.NET request.
                urlParams = string.Join("&", additionalParemeters.Select(x => string.Format("{0}={1}", x.Key, OAuthCommonUtils.UrlEncode(x.Value))));
            }
            //Redirect the user to the authorization page.
            HttpContext.Current.Response.Redirect(string.Format("{0}?{2}={1}{3}", oauthorize_url, oauth_token, OAUTH_AUTH_TOKEN_PARAM, !string.IsNullOrEmpty(urlParams) ? "&" + urlParams : ""), false);
        }

        /// <summary>
        /// Gets an access token
        /// </summary>
        public Dictionary<string, string> GetAccessToken(string access_url, AuthType atype)
        {
            // The verifier and token enter the signature base URL-encoded and are swapped back to
            // raw values after the signature is added.
            Dictionary<string, string> Params = new Dictionary<string, string>();

            Params.Add(OAUTH_VERIFIER_PARAM, OAuthCommonUtils.UrlEncode(_Verifier));
            Params.Add(OAUTH_AUTH_TOKEN_PARAM, OAuthCommonUtils.UrlEncode(_Token));

            string timestamp = OAuthCommonUtils.getTimestamp(_TimeDelta);
            string nonce = OAuthCommonUtils.getNonce();

            Params.Add(OAUTH_CONSUMER_KEY_PARAM, _ConsumerKey);
            Params.Add(OAUTH_NONCE_PARAM, nonce);
            Params.Add(OAUTH_VERSION_PARAM, OAUTH_VERSION);
            Params.Add(SIGN_METHOD_PARAM, SING_METHOD);
            Params.Add(TIMESTAMP_PARAM, timestamp);

            string basesign = OAuthCommonUtils.getBasesign("GET", access_url, Params);
            // Signs with the TokenSecret still held from the request-token step, before the
            // response below replaces it.
            string signature = OAuthCommonUtils.getHMACSHA1(_ConsumerSecret, _TokenSecret, basesign);

            string oauthHeader = string.Empty;

            Params.Add(OAUTH_SIGN_PARAM, signature);

            Params[OAUTH_AUTH_TOKEN_PARAM] = _Token;
            Params[OAUTH_VERIFIER_PARAM] = _Verifier;

            if (atype == AuthType.AuthHeader)
            {
                oauthHeader = OAuthCommonUtils.getAuthHeader(Params);
            }

            Dictionary<string, string> response = null;

            // In header mode nothing is appended to the URL; in URL mode all parameters, including
            // the signature, are appended.
            response = OAuthCommonUtils.sendGetRequest(access_url + ((atype != AuthType.AuthHeader) ? OAuthCommonUtils.getParametersString(Params) : ""), true, oauthHeader);

            // The returned access token and secret overwrite the request ones and become the
            // credentials that SendRequest signs with.
            if (response.ContainsKey(OAUTH_AUTH_TOKEN_PARAM))
                _Token = response[OAUTH_AUTH_TOKEN_PARAM];

            if (response.ContainsKey(OAUTH_AUTH_TOKEN_SECRET_PARAM))
                _TokenSecret = response[OAUTH_AUTH_TOKEN_SECRET_PARAM];

            return response;
        }

        /// <summary>
        /// Makes a signed GET to url with the stored token. It returns the body held under
        /// raw_response, or an empty string when the response is null or has no such entry.
        /// </summary>
        public string SendRequest(string url, AuthType att)
        {
            string timestamp = OAuthCommonUtils.getTimestamp(_TimeDelta);
            string nonce = OAuthCommonUtils.getNonce();

            Dictionary<string, string> Params = new Dictionary<string, string>();
            Params.Add(OAUTH_CONSUMER_KEY_PARAM, _ConsumerKey);
            Params.Add(OAUTH_NONCE_PARAM, nonce);
            Params.Add(OAUTH_VERSION_PARAM, OAUTH_VERSION);
            Params.Add(SIGN_METHOD_PARAM, SING_METHOD);
            Params.Add(TIMESTAMP_PARAM, timestamp);
            // The token is encoded only for signing and restored raw after the signature is added,
            // as in GetAccessToken.
            Params.Add(OAUTH_AUTH_TOKEN_PARAM, OAuthCommonUtils.UrlEncode(_Token));

            string baseSign = OAuthCommonUtils.getBasesign("GET", url, Params);

            string signature = OAuthCommonUtils.getHMACSHA1(_ConsumerSecret, _TokenSecret, baseSign);

            Params.Add(OAUTH_SIGN_PARAM, signature);

            Params[OAUTH_AUTH_TOKEN_PARAM] = _Token;

            string paramsToSend = string.Empty;
            string oauthHeader = string.Empty;

            if (att == AuthType.AuthHeader)
            {
                oauthHeader = OAuthCommonUtils.getAuthHeader(Params);
            }
            else
                paramsToSend = OAuthCommonUtils.getParametersString(Params);

            Dictionary<string, string> response = OAuthCommonUtils.sendGetRequest(url + paramsToSend, true, oauthHeader);
            if (response != null && response.ContainsKey("raw_response"))
                return response["raw_response"];
            else
                return "";
        }
    }
}
