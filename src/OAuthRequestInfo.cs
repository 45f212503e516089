namespace Ixrodor.Providers.Twitter {
    using System.Web;

    public struct OAuthRequestInfo {
        public string RequestUrl;
        public string RequestToken;
        public string RequestTokenSecret;

        /// <summary>
        /// The raw reply is appended unchanged to the authorize URL, so the oauth_token inside it
        /// is what the user's browser receives.
        /// </summary>
        public static OAuthRequestInfo FromUrlEncodedString(string encodedText, string authorizeUrl) {
            var nvc = HttpUtility.ParseQueryString(encodedText);
            return new OAuthRequestInfo() {
                RequestUrl = authorizeUrl + "?" + encodedText,
                RequestToken = nvc["oauth_token"],
                RequestTokenSecret = nvc["oauth_token_secret"],
            };
        }
    }
}
