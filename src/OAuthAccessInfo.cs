/*
 * Holds the four fields of an access-token reply and builds them from its form-encoded body; any
 * field missing from the body stays null, because the parsed collection returns null for absent
 * names.
 */
namespace Ixrodor.Providers.Twitter {
    using System.Web;

    public struct OAuthAccessInfo {
        public string UserId;
        public string ScreenName;
        public string AccessToken;
        public string AccessTokenSecret;

        public static OAuthAccessInfo FromUrlEncodedString(string encodedText) {
            var nvc = HttpUtility.ParseQueryString(encodedText);
            return new OAuthAccessInfo() {
                UserId = nvc["user_id"],
                ScreenName = nvc["screen_name"],
                AccessToken = nvc["oauth_token"],
                AccessTokenSecret = nvc["oauth_token_secret"],
            };
        }
    }
}
