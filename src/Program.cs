/*
 * Composes this assembly's services and providers with MEF, registers the services for URL lookup,
 * then runs console lines as commands until end of input or quit. Opening an article starts a
 * background thread that polls its reader. The reader field links that thread to the console
 * thread, because replacing or clearing the field ends the poll loop. Both threads print through
 * one synchronized writer.
 */
namespace Ixrodor {
    using System;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;
    using Ixrodor.Providers;
    using Ixrodor.Providers.Twitter;

    /// <summary>
    /// The start: composes the services and providers of this assembly, registers the services,
    /// and runs the typed commands, one a line.
    /// </summary>
    public class Program {
        [ImportMany]
        public Service[] Services { get; set; }

        [ImportMany]
        public Provider[] Providers { get; set; }

        private readonly TextWriter output;
        /// <summary>
        /// Set by auth and used by pin, so pin always answers the most recent auth; before any auth
        /// it is null.
        /// </summary>
        private OAuthRequestInfo requestInfo;
        /// <summary>
        /// Volatile because the poll thread reads it on each pass while the console thread replaces
        /// or clears it; a poll loop runs only while this field still holds its own reader.
        /// </summary>
        private volatile ArticleReader reader;

        private Program(TextWriter output) {
            // Each call on the synchronized writer is locked, so lines from the poll thread and
            // the console thread do not interleave mid-line.
            this.output = TextWriter.Synchronized(output);
        }

        public static Program Compose(TextWriter output) {
            var program = new Program(output);
            var container = new CompositionContainer(new AssemblyCatalog(typeof(Program).Assembly));
            container.ComposeParts(program);
            Service.Register(program.Services);
            return program;
        }

        public static void Main(string[] args) {
            if (args.Contains("--http")) {
                TwitterClient.UseHttpsProtocol = false;
            }
            // The reader's stream, sample and the other requests go through one proxy, and so
            // share one connection pool.
            ServicePointManager.DefaultConnectionLimit = 16;
            var program = Program.Compose(Console.Out);
            string line;
            // Stops at end of input, where ReadLine gives null, or at a line that trims to quit;
            // Close then disposes any open reader.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit") {
                program.Execute(line);
            }
            program.Close();
        }

        public void Execute(string line) {
            // Splits at the first space only: "tweet a b" gives the command tweet and the argument
            // "a b", and a blank line becomes "" and does nothing.
            var words = line.Trim().Split(new[] { ' ' }, 2);
            var argument = words.Length > 1 ? words[1].Trim() : string.Empty;
            // An exception from any command, such as FormatException from int.Parse on a bad
            // count, prints its message, and the loop goes on.
            try {
                switch (words[0]) {
                    case "":
                        break;
                    case "menu":
                        this.Menu();
                        break;
                    case "auth":
                        // Each auth replaces the stored request token, so the PIN given to pin
                        // must come from the latest one.
                        this.requestInfo = TwitterService.CreateConsumer().GetRequestToken();
                        this.output.WriteLine(this.requestInfo.RequestUrl);
                        break;
                    case "pin":
                        TwitterService.AccessInfo = TwitterService.CreateConsumer().GetAccessToken(this.requestInfo, argument);
                        this.output.WriteLine("authorized as " + TwitterService.AccessInfo.ScreenName);
                        break;
                    case "open":
                        this.Open(argument);
                        break;
                    case "close":
                        this.Close();
                        break;
                    case "tweet":
                    case "timeline":
                    case "sample":
                        var client = TwitterService.CreateClient();
                        if (client == null) {
                            this.output.WriteLine("not authorized: run auth and pin first");
                        }
                        else if (words[0] == "tweet") {
                            this.output.WriteLine(client.TweetStatus(argument));
                        }
                        else if (words[0] == "timeline") {
                            this.output.WriteLine(client.RetrieveTimeline(int.Parse(argument)));
                        }
                        else {
                            this.Sample(client, int.Parse(argument));
                        }
                        break;
                    default:
                        this.output.WriteLine("unknown command: " + words[0]);
                        break;
                }
            }
            catch (Exception ex) {
                this.output.WriteLine(ex.Message);
            }
        }

        private void Menu() {
            foreach (var provider in this.Providers) {
                this.output.WriteLine(provider.Title);
                // If a provider calls back later from another thread, its boards can print after
                // the next provider's title.
                provider.CreateBoardMenu((boards, error) => {
                    if (error != null) {
                        this.output.WriteLine("  " + error.Message);
                        return;
                    }
                    foreach (var board in boards) {
                        this.output.WriteLine("  {0} ({1})", board.Title, board.Desc.Board);
                    }
                });
            }
        }

        private void Open(string url) {
            BoardDesc? bdesc;
            ArticleDesc? adesc;
            var service = Service.ParseUrl(url, out bdesc, out adesc);
            if (service == null) {
                this.output.WriteLine("unknown URL: " + url);
                return;
            }
            if (adesc == null) {
                this.output.WriteLine("board: " + bdesc.Value.Board);
                return;
            }
            // Disposes the previous reader and clears the field, so the old poll thread leaves its
            // loop at its next check.
            this.Close();
            var desc = adesc.Value;
            var reader = service.CreateArticleReader(desc, true);
            this.reader = reader;
            var thread = new Thread(() => this.Poll(service, desc, reader));
            thread.IsBackground = true;
            thread.Start();
            this.output.WriteLine("reading " + desc.WebEntityUrl);
        }

        private void Poll(Service service, ArticleDesc desc, ArticleReader reader) {
            // Checked only between sleeps: after a switch no new fetch starts, but a fetch already
            // under way and the sleep after it still run.
            while (this.reader == reader) {
                reader.GetNewCommentsImpl<object>((archive, error, state) => {
                    foreach (var comment in archive) {
                        var contents = service.ExtractCommentContents(desc.Key, comment);
                        // Comment 5 prints as "#5 name (@id) yyyy/MM/dd HH:mm:ss: body" in local
                        // time, with body lines joined by spaces; an Error comment gets the prefix
                        // "[error] ".
                        this.output.WriteLine("{0}#{1} {2} (@{3}) {4}: {5}",
                            (comment.Type & CommentType.Error) != 0 ? "[error] " : string.Empty,
                            comment.Number, contents.Name, contents.Id,
                            contents.PostTime.ToLocalTime().ToInvariantString("yyyy/MM/dd HH:mm:ss"),
                            string.Join(" ", comment.Body));
                    }
                }, null);
                Thread.Sleep(service.MinimumReadInterval);
            }
        }

        /// <summary>
        /// Prints the sampled stream's lines for the given seconds, then closes it.
        /// </summary>
        private void Sample(TwitterClient client, int seconds) {
            using (var response = client.ListenSampledStatus()) {
                var stream = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                var end = DateTime.UtcNow.AddSeconds(seconds);
                // Reading one line ahead asynchronously lets Wait give up at the deadline instead
                // of blocking on a quiet stream.
                var next = stream.ReadLineAsync();
                TimeSpan left;
                // Ends at the deadline, when a read does not finish in the time left, or at end of
                // stream; with seconds 0 or less the loop never runs and nothing prints.
                while ((left = end - DateTime.UtcNow) > TimeSpan.Zero && next.Wait(left) && next.Result != null) {
                    if (next.Result.Length > 0) {
                        this.output.WriteLine(next.Result);
                    }
                    next = stream.ReadLineAsync();
                }
            }
        }

        public void Close() {
            // Takes the field once and clears it before disposing; a second Close finds null and
            // does nothing.
            var reader = this.reader;
            this.reader = null;
            if (reader != null) {
                reader.Dispose();
            }
        }
    }
}
