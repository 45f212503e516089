/*
 * Pairs a parameter set with the method, URL and HMAC-SHA1 signature computed over them, and
 * renders them as a query string or a full request URL. The signature is stored apart from the
 * parameters, so it is not part of the text it signs, and it is appended last.
 */
namespace Ixrodor.Providers.Twitter {
    public sealed class OAuthSignature {
        private readonly OAuthParameters source;
        private readonly string url;
        private readonly string method;
        private string signature;

        private OAuthSignature(OAuthParameters source, string url, string method, string signature) {
            this.source = source;
            this.url = url;
            this.method = method;
            this.signature = signature;
        }

        /// <summary>
        /// Signs with an empty token secret, for requests made before any token exists.
        /// </summary>
        public static OAuthSignature Sign(OAuthParameters source, string consumerSecret, string httpMethod, string url) {
            string signature = source.GetSignature(consumerSecret, null, httpMethod, url);
            return new OAuthSignature(source, url, httpMethod, signature);
        }

        public static OAuthSignature Sign(OAuthParameters source, string consumerSecret, string accessTokenSecret, string httpMethod, string url) {
            string signature = source.GetSignature(consumerSecret, accessTokenSecret, httpMethod, url);
            return new OAuthSignature(source, url, httpMethod, signature);
        }

        public OAuthParameters Source {
            get { return this.source; }
        }

        public string Url {
            get { return this.url; }
        }

        public string Method {
            get { return this.method; }
        }

        public string ToRequestableUrl() {
            return this.url + "?" + this.ToQueryString();
        }

        public string ToQueryString() {

            // The parameter object is read again here, so any change made to it after Sign would
            // no longer match the signature.
            string signedText = this.source.ToUrlEncodedString();
            if (!string.IsNullOrEmpty(signedText)) {
                signedText += "&";
            }
            signedText += "oauth_signature=" + OAuthUtil.UrlEncode(this.signature);
            return signedText;
        }
    }
}
