/*
 * Builds HttpWebRequests with only keep-alive and proxy set; all other settings keep the framework
 * defaults.
 */
namespace Ixrodor {
    using System;
    using System.Net;

    public static class NetUtility {
        public static HttpWebRequest CreateDefaultRequest(string url, bool keepAlive, bool useProxy) {
            // new Uri throws UriFormatException when the string is not an absolute URI.
            return NetUtility.CreateDefaultRequest(new Uri(url), keepAlive, useProxy);
        }

        /// <summary>
        /// useProxy keeps the default proxy (http_proxy under Mono); false connects directly.
        /// </summary>
        public static HttpWebRequest CreateDefaultRequest(Uri url, bool keepAlive, bool useProxy) {
            // The cast assumes http or https; an ftp or file URI yields another WebRequest type,
            // and the cast then throws InvalidCastException.
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.KeepAlive = keepAlive;
            if (!useProxy) {
                request.Proxy = null;
            }
            return request;
        }
    }
}
