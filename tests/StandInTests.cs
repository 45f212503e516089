/*
 * Runs a local TwitterServer once per test class and makes it the HTTP proxy for every request, so
 * the OAuth PIN flow, streaming readers and console commands all talk to it over plain HTTP. Each
 * test composes its own Program writing into a StringWriter, and Run returns only the text one
 * command added. SignIn goes from request token through the sign-in page to an access token for a
 * given screen name and language. Dispose closes the Program and resets the static settings, which
 * relies on the assembly running tests one at a time.
 */
namespace Ixrodor.Tests {
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text.RegularExpressions;
    using System.Threading;
    using Ixrodor.Providers;
    using Ixrodor.Providers.Twitter;
    using Stubs.Twitter;
    using Xunit;

    /// <summary>
    /// Twitter's stand-in, started in-process on a free port, as the proxy of every request.
    /// </summary>
    public sealed class StandInFixture : IDisposable {
        public readonly TwitterServer Server;
        public readonly int Port;

        public StandInFixture() {
            // Listening on port 0 and stopping at once gives a port number the OS just reported
            // free, which the server then binds itself.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            this.Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            this.Server = new TwitterServer(this.Port, "YOUR_CONSUMER_KEY", "YOUR_CONSUMER_SECRET");
            this.Server.Start();
        }

        public void Dispose() {
            this.Server.Stop();
        }
    }

    public class StandInTests : IClassFixture<StandInFixture>, IDisposable {
        private readonly StringWriter output = new StringWriter();
        private readonly Program program;

        public StandInTests(StandInFixture fixture) {
            // xUnit runs the constructor before every test, and Dispose clears the proxy after
            // each one, so it has to be set here each time.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + fixture.Port);
            TwitterClient.UseHttpsProtocol = false;
            this.program = Program.Compose(this.output);
        }

        public void Dispose() {
            this.program.Close();
            TwitterService.AccessInfo = default(OAuthAccessInfo);
            WebRequest.DefaultWebProxy = null;
        }

        /// <summary>
        /// The stand-in's sign-in page for the request token's URL: returns its PIN.
        /// </summary>
        private static string Authorize(string requestUrl, string name, string lang) {
            // The request URL already carries a query, so extra parameters are joined with &. The
            // PIN is read from the page text.
            var page = new WebClient().DownloadString(requestUrl + "&screen_name=" + name + "&lang=" + lang);
            return Regex.Match(page, @"PIN: (\d+)").Groups[1].Value;
        }

        private static OAuthAccessInfo SignIn(string name, string lang) {
            var consumer = TwitterService.CreateConsumer();
            var request = consumer.GetRequestToken();
            // The PIN serves as the verifier that exchanges the request token for access
            // credentials.
            return consumer.GetAccessToken(request, Authorize(request.RequestUrl, name, lang));
        }

        private string Run(string command) {
            // The writer keeps everything written so far, so the text before the command is cut
            // off by its earlier length.
            var start = this.output.ToString().Length;
            this.program.Execute(command);
            return this.output.ToString().Substring(start);
        }

        [Fact]
        public void PinFlowFillsAccessInfoAndAWrongPinFails() {
            // The auth command prints the authorization URL, which must not expose the token
            // secret.
            var url = this.Run("auth").Trim();
            Assert.DoesNotContain("oauth_token_secret", url);
            // The sign-in page is visited but its PIN is dropped, so "pin 0" is a wrong verifier.
            // The 401 leaves AccessInfo empty.
            Authorize(url, "carol", "ja");
            Assert.Contains("401", this.Run("pin 0"));
            Assert.Null(TwitterService.AccessInfo.AccessToken);

            // A fresh auth gives a new request token, and its own PIN completes the sign-in.
            var pin = Authorize(this.Run("auth").Trim(), "carol", "ja");
            Assert.Equal("authorized as carol", this.Run("pin " + pin).Trim());
            Assert.Equal("carol", TwitterService.AccessInfo.ScreenName);
        }

        [Fact]
        public void ReaderShowsAJapaneseTweetOnTrack() {
            var alice = SignIn("alice", "ja");
            var bob = SignIn("bob", "en");
            TwitterService.AccessInfo = alice;
            Service service;
            ArticleDesc desc;
            using (var reader = ReaderTests.Open("http://twitter.ixrodor.jp/stream/status/filter?track=tv&languages=ja", out service, out desc)) {
                // This gives the reader time to connect its stream before any tweet is sent.
                Thread.Sleep(3000);
                // Of the three tweets, the test expects only the last to arrive: one comes from an
                // English-language user while the filter asks for ja, and one begins with RT.
                new TwitterClient(TwitterService.CreateConsumer(), bob).TweetStatus("I watch tv");
                new TwitterClient(TwitterService.CreateConsumer(), alice).TweetStatus("RT I watch tv");
                new TwitterClient(TwitterService.CreateConsumer(), alice).TweetStatus("#tv I  watch  tv & <b> http://example.com/?a=1&b=2 @bob");
                var comment = ReaderTests.NextComment(reader, 10);
                // The hashtag is removed and double spaces are collapsed, leaving a leading space.
                // The ampersand and tag come through as plain text.
                Assert.Equal(new[] { " I watch tv & <b> http://example.com/?a=1&b=2 @bob" }, comment.Body);
                var contents = service.ExtractCommentContents(desc.Key, comment);
                // Name and Id hold the screen name, and Mail holds the profile URL.
                Assert.Equal(new[] { "alice", "http://twitter.com/alice", "alice" }, new[] { contents.Name, contents.Mail, contents.Id });
                Assert.InRange(DateTime.UtcNow - contents.PostTime, TimeSpan.Zero, TimeSpan.FromMinutes(1));
                // No further comment within 2 s confirms that the other two tweets were dropped.
                Assert.Null(ReaderTests.NextComment(reader, 2));
            }
        }

        [Fact]
        public void ReaderWithAWrongSecretShowsTheRefusal() {
            var alice = SignIn("alice", "ja");
            // A wrong token secret makes the signature fail, and the refusal appears as an error
            // comment.
            alice.AccessTokenSecret = "wrong";
            TwitterService.AccessInfo = alice;
            Service service;
            ArticleDesc desc;
            using (var reader = ReaderTests.Open("http://twitter.ixrodor.jp/stream/status/filter?track=tv", out service, out desc)) {
                var comment = ReaderTests.NextComment(reader, 10);
                Assert.Equal(CommentType.Error, comment.Type);
                Assert.Contains("Unauthorized", comment.Body[1]);
            }
        }

        [Fact]
        public void TweetComesBackInTheTimeline() {
            TwitterService.AccessInfo = SignIn("dave", "en");
            // The tweet command prints the created status as XML, and "timeline 1" shows it again
            // as the latest.
            Assert.Contains("<text>hello timeline</text>", this.Run("tweet hello timeline"));
            Assert.Contains("<text>hello timeline</text>", this.Run("timeline 1"));
        }

        [Fact]
        public void SampleDeliversATweet() {
            var erin = SignIn("erin", "en");
            TwitterService.AccessInfo = erin;
            // Run returns only when the sample command ends, so the tweet has to be sent from
            // another thread while it runs.
            var tweeter = new Thread(() => {
                Thread.Sleep(2000);
                new TwitterClient(TwitterService.CreateConsumer(), erin).TweetStatus("sampled");
            });
            tweeter.Start();
            Assert.Contains("<text>sampled</text>", this.Run("sample 4"));
            // Join makes the tweet finish before Dispose resets AccessInfo and the proxy.
            tweeter.Join();
        }
    }
}
