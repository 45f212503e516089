// A stand-in for Twitter's API: the OAuth 1.0 HMAC-SHA1 check of each request.
namespace Stubs.Twitter {
    using System;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    public static class OAuthCheck {
        /// <summary>
        /// Percent-encodes the UTF-8 bytes of the value per RFC 3986.
        /// </summary>
        public static string Encode(string value) {
            var sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value ?? string.Empty)) {
                if ('a' <= b && b <= 'z' || 'A' <= b && b <= 'Z' || '0' <= b && b <= '9' || b == '-' || b == '.' || b == '_' || b == '~') {
                    sb.Append((char)b);
                }
                else {
                    sb.Append('%').Append(b.ToString("X2"));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns null when the signature holds, else the reason it does not.
        /// </summary>
        public static string Verify(string method, Uri url, NameValueCollection parameters, string consumerSecret, string tokenSecret) {
            // Only the signature is checked; oauth_timestamp and oauth_nonce are not read, whereas
            // Twitter rejects requests whose timestamp is too far from its clock.
            var pairs = parameters.AllKeys.Where(name => name != "oauth_signature")
                .SelectMany(name => parameters.GetValues(name).Select(value => Encode(name) + "=" + Encode(value)))
                .OrderBy(pair => pair.Substring(0, pair.IndexOf('=')), StringComparer.Ordinal)
                .ThenBy(pair => pair, StringComparer.Ordinal);
            var text = method + "&" + Encode(url.GetLeftPart(UriPartial.Path)) + "&" + Encode(string.Join("&", pairs));
            var key = Encode(consumerSecret) + "&" + Encode(tokenSecret);
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key))) {
                var expected = Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(text)));
                return expected == parameters["oauth_signature"] ? null : "invalid signature";
            }
        }
    }
}
