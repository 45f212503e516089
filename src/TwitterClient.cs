/*
 * Signs and sends authorized calls to fixed service endpoints using a consumer and a user's access
 * token: a timeline fetch, a status update and two streaming connections. Each public method
 * builds parameters with the consumer key and access token and adds its own. It then hands them to
 * Request, which returns the body as a string, or to RequestForResponse, which returns the open
 * response.
 */
namespace Ixrodor.Providers.Twitter {
    using System;
    using System.Net;

    public class TwitterClient {
        /// <summary>
        /// Global switch read on every call; while it is set, each URL starting with http: is sent
        /// and signed as https.
        /// </summary>
        public static bool UseHttpsProtocol = true;

        private const string TIMELINE_URL = "http://twitter.com/statuses/home_timeline.xml";
        private const string UPDATE_URL = "http://twitter.com/statuses/update.xml";
        private const string STATUS_FILTER_URL = "http://stream.twitter.com/1/statuses/filter.json";
        private const string STATUS_SAMPLE_URL = "http://stream.twitter.com/1/statuses/sample.xml";

        private readonly OAuthConsumer consumer;
        private readonly OAuthAccessInfo accessInfo;

        /// <summary>
        /// Turns off the Expect: 100-continue handshake for the hosts of the three POST URLs, so
        /// bodies are sent without waiting for the server's go-ahead.
        /// </summary>
        static TwitterClient() {
            ServicePointManager.FindServicePoint(new Uri(UPDATE_URL)).Expect100Continue = false;
            ServicePointManager.FindServicePoint(new Uri(STATUS_FILTER_URL)).Expect100Continue = false;
            ServicePointManager.FindServicePoint(new Uri(STATUS_SAMPLE_URL)).Expect100Continue = false;
        }

        public TwitterClient(OAuthConsumer consumer, OAuthAccessInfo accessInfo) {
            this.consumer = consumer;
            this.accessInfo = accessInfo;
        }

        public string RetrieveTimeline(int count) {
            var parameters = OAuthParameters.Create(consumer.ConsumerKey, accessInfo.AccessToken);
            // Extra parameters are set before signing, so the signature covers them and they are
            // sent alongside the oauth ones.
            parameters["count"] = count.ToString();
            return Request(TIMELINE_URL, "GET", parameters);
        }

        public string TweetStatus(string status) {
            var parameters = OAuthParameters.Create(consumer.ConsumerKey, accessInfo.AccessToken);
            parameters["status"] = status;
            return Request(UPDATE_URL, "POST", parameters);
        }

        /// <summary>
        /// Empty or null filters are left out of the request. The response is returned open, and
        /// the caller must dispose it.
        /// </summary>
        public HttpWebResponse ListenFilteredStatus(string track, string follow, string locations) {
            var parameters = OAuthParameters.Create(consumer.ConsumerKey, accessInfo.AccessToken);
            if (!string.IsNullOrEmpty(track)) parameters["track"] = track;
            if (!string.IsNullOrEmpty(follow)) parameters["follow"] = follow;
            if (!string.IsNullOrEmpty(locations)) parameters["locations"] = locations;
            return RequestForResponse(STATUS_FILTER_URL, "POST", parameters);
        }

        public HttpWebResponse ListenSampledStatus() {
            var parameters = OAuthParameters.Create(consumer.ConsumerKey, accessInfo.AccessToken);
            return RequestForResponse(STATUS_SAMPLE_URL, "POST", parameters);
        }

        private string Request(string url, string method, OAuthParameters parameters) {
            if (UseHttpsProtocol && url.StartsWith("http:")) {
                // The rewrite comes before signing because the signature covers the exact URL.
                url = "https" + url.Substring(4);
            }
            var signature = OAuthSignature.Sign(parameters, consumer.ConsumerSecret, accessInfo.AccessTokenSecret, method, url);
            return OAuthConsumer.RequestForString(parameters, signature);
        }

        private HttpWebResponse RequestForResponse(string url, string method, OAuthParameters parameters) {
            if (UseHttpsProtocol && url.StartsWith("http:")) {
                url = "https" + url.Substring(4);
            }
            var signature = OAuthSignature.Sign(parameters, consumer.ConsumerSecret, accessInfo.AccessTokenSecret, method, url);
            return OAuthConsumer.RequestForResponse(parameters, signature);
        }
    }
}
