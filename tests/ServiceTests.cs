/*
 * Turns off parallel test runs for the whole assembly, because the tests share static state such
 * as TwitterService.AccessInfo, WebRequest.DefaultWebProxy and TwitterClient.UseHttpsProtocol. The
 * tests below check the program as composed: the Twitter provider lists four boards, each backed
 * by TwitterService, and Service.ParseUrl tells stream, board and search URLs apart and rejects
 * other hosts.
 */
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Ixrodor.Tests {
    using System.IO;
    using System.Linq;
    using Ixrodor.Providers;
    using Ixrodor.Providers.Twitter;
    using Xunit;

    /// <summary>
    /// The service and provider as Program composes and registers them.
    /// </summary>
    public class ServiceTests {
        private readonly Program program = Program.Compose(TextWriter.Null);

        [Fact]
        public void BoardMenuListsTheFourBoardsOnTwitterService() {
            BoardInfo[] boards = null;
            // Single throws unless exactly one provider has this title.
            this.program.Providers.Single(p => p.Title == "Twitter").CreateBoardMenu((b, error) => boards = b);
            Assert.Equal(new[] { "Twitter テレビ実況", "Twitter AMラジオ実況", "Twitter FMラジオ実況", "Twitter その他" }, boards.Select(b => b.Title));
            // The board keys come in the same order as the titles above.
            Assert.Equal(new[] { "twtv", "twradioam", "twradiofm", "twmisc" }, boards.Select(b => b.Desc.Board));
            Assert.All(boards, b => Assert.IsType<TwitterService>(b.Service));
        }

        [Fact]
        public void ParseUrlTellsStreamsBoardsAndUnknownHosts() {
            BoardDesc? bdesc;
            ArticleDesc? adesc;
            Assert.IsType<TwitterService>(Service.ParseUrl("http://twitter.ixrodor.jp/stream/status/filter?track=tv&languages=ja", out bdesc, out adesc));
            Assert.Equal("stream", bdesc.Value.Board);
            // The article's web URL keeps the original query string as it was.
            Assert.Equal("?track=tv&languages=ja", adesc.Value.WebEntityUrl.Query);

            Assert.NotNull(Service.ParseUrl("http://twitter.com/twtv", out bdesc, out adesc));
            Assert.Equal("twtv", bdesc.Value.Board);
            // A board URL fills only the board description and leaves the article null.
            Assert.Null(adesc);

            Assert.NotNull(Service.ParseUrl("http://twitter.com/#search?q=tv", out bdesc, out adesc));
            // A search is turned into a stream article whose key ends in a track query built from
            // q. Its web URL is the stream path followed by that key.
            Assert.Equal("http://twitter.com/stream/" + adesc.Value.Article, adesc.Value.WebEntityUrl.ToString());
            Assert.EndsWith("?track=tv", adesc.Value.Article);

            // An unknown host gives no service and sets both outputs to null.
            Assert.Null(Service.ParseUrl("http://example.com/twtv", out bdesc, out adesc));
            Assert.Null(bdesc);
            Assert.Null(adesc);
        }
    }
}
