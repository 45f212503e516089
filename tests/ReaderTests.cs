/*
 * Opens article readers from URLs and checks what they report: the message shown when no
 * credentials are set, the follow query for a user URL, percent-encoding of a non-BMP character,
 * and the error shown when a proxy takes the connection but never replies. Open and NextComment
 * are also used by StandInTests. Dispose resets the static credentials and default proxy so that
 * the next test does not inherit them.
 */
namespace Ixrodor.Tests {
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using Ixrodor.Providers;
    using Ixrodor.Providers.Twitter;
    using Xunit;

    /// <summary>
    /// Readers opened as the start opens them: Service.ParseUrl, then CreateArticleReader.
    /// </summary>
    public class ReaderTests : IDisposable {
        private readonly Program program = Program.Compose(TextWriter.Null);

        public void Dispose() {
            // These are static and shared by every test, which is why the assembly turns off
            // parallel runs.
            TwitterService.AccessInfo = default(OAuthAccessInfo);
            WebRequest.DefaultWebProxy = null;
        }

        public static ArticleReader Open(string url, out Service service, out ArticleDesc desc) {
            BoardDesc? bdesc;
            ArticleDesc? adesc;
            service = Service.ParseUrl(url, out bdesc, out adesc);
            // Value throws InvalidOperationException when the URL gives no article, such as a
            // plain board URL, so Open only accepts article URLs.
            desc = adesc.Value;
            return service.CreateArticleReader(desc, true);
        }

        /// <summary>
        /// Polls the reader until a comment comes, for at most the given seconds.
        /// </summary>
        public static Comment NextComment(ArticleReader reader, int seconds) {
            Comment result = null;
            // Each pass asks the reader for new comments, keeps the first one of the archive, and
            // sleeps 200 ms. With 5 seconds that is about 25 polls. When the deadline passes with
            // nothing, the result is null.
            for (var end = DateTime.UtcNow.AddSeconds(seconds); result == null && DateTime.UtcNow < end; Thread.Sleep(200)) {
                reader.GetNewCommentsImpl<object>((archive, error, state) => result = archive.Count > 0 ? archive[0] : null, null);
            }
            return result;
        }

        [Fact]
        public void SearchWithoutCredentialsShowsTheNotSetMessage() {
            Service service;
            ArticleDesc desc;
            using (var reader = Open("http://twitter.com/#search?q=tv", out service, out desc)) {
                var comment = NextComment(reader, 5);
                // Without AccessInfo the reader does not throw; it reports the problem as an
                // ordinary comment.
                Assert.Equal(new[] { "USERNAME and/or PASSWORD are not set!!" }, comment.Body);
                Assert.Equal("Ixrodor", service.ExtractCommentContents(desc.Key, comment).Name);
            }
        }

        [Fact]
        public void UserUrlOpensAReaderThatFollowsTheUser() {
            Service service;
            ArticleDesc desc;
            using (Open("http://twitter.com/alice/status/123", out service, out desc)) {
                // A status URL gives an article that follows the user in the path, not the status
                // number.
                Assert.EndsWith("?follow=alice", desc.WebEntityUrl.Query);
            }
        }

        [Fact]
        public void UrlEncodeEscapesASurrogatePairAsFourBytes() {
            // U+1F600 is one code point held as a surrogate pair, and UTF-8 writes it as four
            // bytes. The following character takes three.
            Assert.Equal("a%F0%9F%98%80%E3%81%82", OAuthUtil.UrlEncode("a\U0001F600あ"));
        }

        /// <summary>
        /// A proxy that takes the connection and never answers: each filter request times out
        /// after 10 s, and the third in a row shows.
        /// </summary>
        [Fact]
        public void TheThirdTimeoutInARowShows() {
            // Port 0 lets the OS choose a port. Started but never accepting, the listener lets
            // connections complete while nothing is read or answered.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try {
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port);
                // Plain HTTP keeps each request an ordinary proxied request that goes to the
                // silent listener.
                TwitterClient.UseHttpsProtocol = false;
                // Any token set gets past the missing-credentials check and makes the reader
                // actually connect.
                TwitterService.AccessInfo = new OAuthAccessInfo() { AccessToken = "token", AccessTokenSecret = "secret" };
                Service service;
                ArticleDesc desc;
                using (var reader = Open("http://twitter.ixrodor.jp/stream/status/filter?track=tv&languages=ja", out service, out desc)) {
                    // Three 10 s timeouts take 30 s. The 50 s limit leaves room for the waits
                    // between retries.
                    var comment = NextComment(reader, 50);
                    Assert.Equal(CommentType.Error, comment.Type);
                    // The second body line holds the timeout text.
                    Assert.Equal("サーバとの通信がタイムアウトしました", comment.Body[1]);
                }
            }
            finally {
                // Stopping in finally frees the port even when an assertion fails.
                silent.Stop();
            }
        }
    }
}
