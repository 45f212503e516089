/*
 * Collects the oauth_* and request parameters to be signed and sent, kept sorted by name so that
 * the URL-encoded string and the signature base string list them in order. The factories build on
 * each other. CreateDefault sets version, callback, signature method, timestamp and nonce;
 * CreateForRequestToken adds the consumer key; Create adds the access token; CreateForAccessToken
 * adds the verifier.
 */
namespace Ixrodor.Providers.Twitter {
    using System;
    using System.Collections.Generic;

    public class OAuthParameters {
        private static readonly Random rng = new Random();

        /// <summary>
        /// Names compare case-insensitively, so setting "Count" overwrites an existing "count".
        /// </summary>
        protected readonly SortedDictionary<string, string> dict = new SortedDictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);

        private OAuthParameters() {
        }

        /// <summary>
        /// Sets only oauth_token, without the consumer key, timestamp, nonce or signature method
        /// that the factories add.
        /// </summary>
        public OAuthParameters(string accessToken) {
            dict["oauth_token"] = accessToken;
        }

        protected OAuthParameters(OAuthParameters original) {
            this.dict = new SortedDictionary<string, string>(original.dict);
        }

        private static OAuthParameters CreateDefault() {
            var result = new OAuthParameters();
            result.dict["oauth_version"] = "1.0";
            result.dict["oauth_callback"] = "oob";
            result.dict["oauth_signature_method"] = "HMAC-SHA1";
            result.dict["oauth_timestamp"] = OAuthUtil.GenerateTimeStamp();
            // The shared Random is not thread-safe, so nonce generation is serialized across
            // callers.
            lock (rng) {
                result.dict["oauth_nonce"] = OAuthUtil.GenerateNonce(rng);
            }
            return result;
        }

        public static OAuthParameters CreateForRequestToken(string consumerKey) {
            var result = CreateDefault();
            result.dict["oauth_consumer_key"] = consumerKey;
            return result;
        }

        public static OAuthParameters Create(string consumerKey, string accessToken) {
            var result = CreateForRequestToken(consumerKey);
            result.dict["oauth_token"] = accessToken;
            return result;
        }

        public static OAuthParameters CreateForAccessToken(string consumerKey, string accessToken, string pin) {
            var result = Create(consumerKey, accessToken);
            result.dict["oauth_verifier"] = pin;
            return result;
        }

        public string this[string name] {
            // Throws KeyNotFoundException for a name that was never set; the setter adds a name or
            // replaces its value.
            get { return this.dict[name]; }
            set { this.dict[name] = value; }
        }

        public string ToUrlEncodedString() {
            return OAuthUtil.GetUrlEncodedString(this.dict);
        }

        public string ToSignatureBaseString(string method, string url) {
            return OAuthUtil.GetSignatureBaseString(method, url, this.dict);
        }

        public string GetSignature(string consumerSecret, string accessTokenSecret, string httpMethod, string url) {
            return OAuthUtil.GenerateSignature(consumerSecret, accessTokenSecret, httpMethod, url, this.dict);
        }
    }
}
