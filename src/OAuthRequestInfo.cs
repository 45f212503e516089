namespace Ixrodor.Providers.Twitter {
    using System.Web;

    public struct OAuthRequestInfo {
        public string RequestUrl;
        public string RequestToken;
        public string RequestTokenSecret;

        /// <summary>
        /// Only the oauth_token of the reply goes on the authorize URL that the user's browser
        /// receives; the token secret stays here.
        /// </summary>
        public static OAuthRequestInfo FromUrlEncodedString(string encodedText, string authorizeUrl) {
            var nvc = HttpUtility.ParseQueryString(encodedText);
            return new OAuthRequestInfo() {
                RequestUrl = authorizeUrl + "?oauth_token=" + HttpUtility.UrlEncode(nvc["oauth_token"]),
                RequestToken = nvc["oauth_token"],
                RequestTokenSecret = nvc["oauth_token_secret"],
            };
        }
    }
}
