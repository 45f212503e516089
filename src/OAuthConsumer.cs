/*
 * Runs the two token exchanges of the OAuth 1.0 PIN flow against one base URL, and sends any
 * signed request over HTTP. GetRequestToken signs with the consumer secret alone and returns the
 * request token plus the authorize URL for the user. GetAccessToken then signs with the
 * request-token secret and the user's PIN and returns the access token. Both go through
 * RequestForString, which reads the whole body; callers that keep the response open use
 * RequestForResponse directly.
 */
namespace Ixrodor.Providers.Twitter {
    using System;
    using System.Net;
    using System.IO;
    using System.Text;

    public class OAuthConsumer {
        private readonly string requestTokenUrl;
        private readonly string accessTokenUrl;
        private readonly string authorizeUrl;

        private readonly string consumerKey;
        private readonly string consumerSecret;

        public OAuthConsumer(string baseUrl, string consumerKey, string consumerSecret) {
            // Trailing slashes are cut, so a base ending in "/oauth/" and one ending in "/oauth"
            // both give ".../oauth/request_token".
            baseUrl = baseUrl.TrimEnd('/');
            this.requestTokenUrl = baseUrl + "/request_token";
            this.accessTokenUrl = baseUrl + "/access_token";
            this.authorizeUrl = baseUrl + "/authorize";
            this.consumerKey = consumerKey;
            this.consumerSecret = consumerSecret;
        }

        public string ConsumerKey {
            get { return this.consumerKey; }
        }

        public string ConsumerSecret {
            get { return this.consumerSecret; }
        }

        public OAuthRequestInfo GetRequestToken() {
            var parameters = OAuthParameters.CreateForRequestToken(this.consumerKey);
            var signature = OAuthSignature.Sign(parameters, this.consumerSecret, "GET", this.requestTokenUrl);
            return OAuthRequestInfo.FromUrlEncodedString(OAuthConsumer.RequestForString(parameters, signature), this.authorizeUrl);
        }

        public OAuthAccessInfo GetAccessToken(OAuthRequestInfo requestInfo, string pin) {
            var parameters = OAuthParameters.CreateForAccessToken(this.consumerKey, requestInfo.RequestToken, pin);
            // The request token's secret completes the HMAC key, so this signature only matches
            // for the token pair returned by GetRequestToken.
            var signature = OAuthSignature.Sign(parameters, this.consumerSecret, requestInfo.RequestTokenSecret, "GET", this.accessTokenUrl);
            return OAuthAccessInfo.FromUrlEncodedString(OAuthConsumer.RequestForString(parameters, signature));
        }

        /// <summary>
        /// Dispatches on the method stored in the signature. GET puts every parameter and the
        /// signature in the query string, POST sends the same text as a form body, and any other
        /// method throws InvalidOperationException.
        /// </summary>
        public static HttpWebResponse RequestForResponse(OAuthParameters parameters, OAuthSignature signature) {
            switch (signature.Method) {
                case "GET":
                    var requestGET = NetUtility.CreateDefaultRequest(new Uri(signature.ToRequestableUrl()), false, true);
                    return (HttpWebResponse)requestGET.GetResponse();
                case "POST": {
                        // The encoded query string is pure ASCII, so the ASCII bytes give the
                        // exact body length set below.
                        byte[] postData = Encoding.ASCII.GetBytes(signature.ToQueryString());
                        HttpWebRequest requestPOST = NetUtility.CreateDefaultRequest(signature.Url, false, true);
                        requestPOST.ServicePoint.Expect100Continue = false;
                        requestPOST.Method = "POST";
                        requestPOST.ContentType = "application/x-www-form-urlencoded";
                        requestPOST.ContentLength = postData.Length;
                        requestPOST.Timeout = 10000;
                        requestPOST.Expect = string.Empty;
                        using (Stream requestStream = requestPOST.GetRequestStream()) {
                            Utility.WriteBytes(requestStream, postData);
                            requestStream.Flush();
                        }
                        return (HttpWebResponse)requestPOST.GetResponse();
                    }
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// The finally block closes the response even when reading fails. The body is decoded as
        /// UTF-8 whatever charset it declares.
        /// </summary>
        public static string RequestForString(OAuthParameters parameters, OAuthSignature signature) {
            HttpWebResponse response = OAuthConsumer.RequestForResponse(parameters, signature);
            try {
                using (var stream = response.GetResponseStream()) {
                    using (var reader = new StreamReader(stream, Encoding.UTF8)) {
                        return reader.ReadToEnd();
                    }
                }
            }
            finally {
                response.Close();
            }
        }
    }
}
