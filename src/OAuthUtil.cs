/*
 * Supplies the OAuth 1.0 encoding and signing helpers: percent-encoding of values, timestamp and
 * nonce generation, the form string of the parameters, the signature base string and the HMAC-SHA1
 * signature. GenerateSignature calls GetSignatureBaseString, which calls GetUrlEncodedString,
 * which calls UrlEncode on each value.
 */
namespace Ixrodor.Providers.Twitter {
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Text;

    public static class OAuthUtil {
        /// <summary>
        /// Letters, digits and - . _ ~ pass through. Other ASCII characters become %XX in
        /// upper-case hex, so a space gives %20 and &amp; gives %26. Non-ASCII characters go to
        /// Uri.EscapeDataString, which emits their UTF-8 bytes.
        /// </summary>
        public static string UrlEncode(string value) {
            var sb = new StringBuilder();
            //
            // .NET と UrlEncode とでは RFC3986 / RFC3629 に対する認識の違いがあり、
            // しかもその違いが仕様書において明示的に記載されていない、と思われる。
            // ( http://msdn.microsoft.com/en-us/library/system.uri.escapedatastring.aspx )
            // 例：一文字に対して３バイト符号化する必要がある場合
            // ・.NET：%E{第一バイト}%E{第二バイト}%{第三バイト}...つまり６バイト
            // ・RFC：%E{第一バイト}%{第二バイト}%{第三バイト}のみ、つまり４バイト
            //
            for (int i = 0; i < value.Length; i++) {
                char c = value[i];
                switch (c) {
                    case '-':
                    case '.':
                    case '_':
                    case '~':
                        sb.Append(c);
                        break;
                    default:
                        if ('a' <= c && c <= 'z' || 'A' <= c && c <= 'Z' || '0' <= c && c <= '9') {
                            sb.Append(c);
                        }
                        else if (c < 128) {
                            sb.Append('%');
                            sb.Append(((int)c).ToString("X2"));
                        }
                        else {
                            // A surrogate pair is escaped as one character, its four UTF-8 bytes.
                            string escaped = Uri.EscapeDataString(char.IsHighSurrogate(c) && i + 1 < value.Length ? value.Substring(i++, 2) : c.ToString());
                            sb.Append(escaped);
                        }
                        break;
                }
            }
            return sb.ToString();
        }

        public static string GenerateTimeStamp() {
            // Whole seconds since the Unix epoch in UTC, rounded to the nearest second by
            // Convert.ToInt64.
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }

        public static string GenerateNonce(Random rng) {
            // Returns a number from 123400 up to 9999998, so the nonce has six or seven digits.
            return rng.Next(123400, 9999999).ToString();
        }

        /// <summary>
        /// Only values are encoded; keys are written as given. The empty case returns early because
        /// removing the trailing separator from an empty builder would throw.
        /// </summary>
        public static string GetUrlEncodedString(IEnumerable<KeyValuePair<string, string>> parameters) {
            var sb = new StringBuilder();
            foreach (var param in parameters) {
                sb.Append(param.Key);
                sb.Append('=');
                sb.Append(OAuthUtil.UrlEncode(param.Value));
                sb.Append('&');
            }
            if (sb.Length == 0) {
                return string.Empty;
            }
            sb.Length--;    // remove tail '&'.
            return sb.ToString();
        }

        public static string GetSignatureBaseString(string method, string url, IEnumerable<KeyValuePair<string, string>> parameters) {
            var sb = new StringBuilder();
            sb.Append(method);
            sb.Append('&');
            sb.Append(OAuthUtil.UrlEncode(url));
            sb.Append('&');
            // The parameter string is encoded a second time here. A value "a b" appears as a%20b
            // in the form string and as a%2520b in the base string.
            sb.Append(OAuthUtil.UrlEncode(OAuthUtil.GetUrlEncodedString(parameters)));
            return sb.ToString();
        }

        public static string GenerateSignature(string consumerSecret, string tokenSecret, string httpMethod, string url, IEnumerable<KeyValuePair<string, string>> parameters) {
            if (string.IsNullOrEmpty(tokenSecret)) {
                tokenSecret = string.Empty;
            }
            string text = OAuthUtil.GetSignatureBaseString(httpMethod, url, parameters);
            // With no token secret, the key is the encoded consumer secret followed by a lone &.
            string key = OAuthUtil.UrlEncode(consumerSecret) + "&" + OAuthUtil.UrlEncode(tokenSecret);
            using (var algorithm = new HMACSHA1(Encoding.ASCII.GetBytes(key))) {
                var byteText = Encoding.ASCII.GetBytes(text);
                return Convert.ToBase64String(algorithm.ComputeHash(byteText), Base64FormattingOptions.None);
            }
        }
    }
}
