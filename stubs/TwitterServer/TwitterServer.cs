// A stand-in for Twitter's API: a plain-http server that the program reaches through its http
// proxy setting, so each request comes with its absolute URL. State lives in memory.
namespace Stubs.Twitter {
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Web;
    using System.Xml.Linq;

    public class TwitterServer {
        private class Token {
            public string Secret = Guid.NewGuid().ToString("N");
            public string Pin;
            public User User;
        }

        private class Stream {
            public Func<Status, bool> Matches;
            public Func<Status, string> Format;
            public BlockingCollection<string> Lines = new BlockingCollection<string>();
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly string consumerKey;
        private readonly string consumerSecret;
        private readonly Random random = new Random();
        private readonly Dictionary<string, Token> requestTokens = new Dictionary<string, Token>();
        private readonly Dictionary<string, Token> accessTokens = new Dictionary<string, Token>();
        private readonly List<User> users = new List<User>();
        private readonly List<Status> statuses = new List<Status>();
        private readonly List<Stream> streams = new List<Stream>();

        public TwitterServer(int port, string consumerKey, string consumerSecret) {
            this.consumerKey = consumerKey;
            this.consumerSecret = consumerSecret;
            this.listener.Prefixes.Add("http://*:" + port + "/");
        }

        public static void Main(string[] args) {
            new TwitterServer(int.Parse(args[0]), args[1], args[2]).Start();
            Console.WriteLine("Twitter stand-in on port " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start() {
            this.listener.Start();
            var thread = new Thread(() => {
                try {
                    while (true) {
                        var context = this.listener.GetContext();
                        new Thread(() => this.Handle(context)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) {
                    // The listener was stopped.
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop() {
            this.listener.Stop();
            lock (this.streams) {
                this.streams.ForEach(stream => stream.Lines.CompleteAdding());
            }
        }

        private void Handle(HttpListenerContext context) {
            var request = context.Request;
            var url = new Uri(request.RawUrl);
            // OAuth parameters come only from the query and a form body; an Authorization header
            // is not read, whereas Twitter accepts OAuth parameters there.
            var parameters = HttpUtility.ParseQueryString(url.Query);
            if (request.HasEntityBody) {
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) {
                    parameters.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
                }
            }
            int status = 200;
            string body;
            try {
                var endpoint = request.HttpMethod + " " + url.GetLeftPart(UriPartial.Path);
                if (endpoint == "GET http://api.twitter.com/oauth/authorize") {
                    body = this.Authorize(parameters, out status);
                }
                else {
                    lock (this.users) {
                        body = this.Check(request.HttpMethod, url, parameters);
                    }
                    if (body != null) {
                        status = 401;
                    }
                    else {
                        body = this.Serve(endpoint, context, parameters, out status);
                    }
                }
            }
            catch (Exception ex) {
                status = 500;
                body = ex.Message + "\n";
            }
            if (body != null) {
                Log(request, status);
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static void Log(HttpListenerRequest request, int status) {
            Console.WriteLine("{0} {1} {2}", request.HttpMethod, request.RawUrl, status);
        }

        /// <summary>
        /// The OAuth check: null when it holds, else the reason.
        /// </summary>
        private string Check(string method, Uri url, NameValueCollection parameters) {
            if (parameters["oauth_consumer_key"] != this.consumerKey) {
                return "unknown consumer key\n";
            }
            Token token = null;
            var name = parameters["oauth_token"];
            if (name != null && !this.requestTokens.TryGetValue(name, out token)) {
                this.accessTokens.TryGetValue(name, out token);
            }
            var reason = OAuthCheck.Verify(method, url, parameters, this.consumerSecret, token == null ? string.Empty : token.Secret);
            return reason == null ? null : reason + "\n";
        }

        private string Authorize(NameValueCollection parameters, out int status) {
            status = 200;
            var name = parameters["screen_name"];
            lock (this.users) {
                Token token;
                if (parameters["oauth_token"] == null || !this.requestTokens.TryGetValue(parameters["oauth_token"], out token)) {
                    status = 401;
                    return "unknown request token\n";
                }
                if (string.IsNullOrEmpty(name)) {
                    return string.Format("<html><body><form method=\"get\"><input type=\"hidden\" name=\"oauth_token\" value=\"{0}\">screen_name <input name=\"screen_name\"> lang <input name=\"lang\"> <input type=\"submit\"></form></body></html>\n", HttpUtility.HtmlAttributeEncode(parameters["oauth_token"]));
                }
                token.User = this.FindUser(name);
                if (token.User == null) {
                    // Any screen name is taken and a user is made on the spot, with no sign-in,
                    // whereas Twitter's authorize page asks the user to sign in.
                    token.User = new User() { Id = this.users.Count + 1, ScreenName = name, Lang = string.IsNullOrEmpty(parameters["lang"]) ? "en" : parameters["lang"] };
                    this.users.Add(token.User);
                }
                token.Pin = this.random.Next(1000000, 10000000).ToString();
                return "<html><body><p>PIN: " + token.Pin + "</p></body></html>\n";
            }
        }

        private User FindUser(string screenName) {
            return this.users.FirstOrDefault(user => string.Equals(user.ScreenName, screenName, StringComparison.OrdinalIgnoreCase));
        }

        private string Serve(string endpoint, HttpListenerContext context, NameValueCollection parameters, out int status) {
            status = 200;
            Token token;
            var tokenName = parameters["oauth_token"] ?? string.Empty;
            lock (this.users) {
                switch (endpoint) {
                    case "GET http://api.twitter.com/oauth/request_token":
                        var name = Guid.NewGuid().ToString("N");
                        this.requestTokens[name] = token = new Token();
                        return string.Format("oauth_token={0}&oauth_token_secret={1}&oauth_callback_confirmed=true", name, token.Secret);
                    case "GET http://api.twitter.com/oauth/access_token":
                        // A request token is good for one try.
                        var known = this.requestTokens.TryGetValue(tokenName, out token);
                        this.requestTokens.Remove(tokenName);
                        if (!known || token.Pin == null || token.Pin != parameters["oauth_verifier"]) {
                            status = 401;
                            return "wrong PIN or request token\n";
                        }
                        name = Guid.NewGuid().ToString("N");
                        this.accessTokens[name] = token = new Token() { User = token.User };
                        return string.Format("oauth_token={0}&oauth_token_secret={1}&user_id={2}&screen_name={3}", name, token.Secret, token.User.Id, HttpUtility.UrlEncode(token.User.ScreenName));
                }
                if (!this.accessTokens.TryGetValue(tokenName, out token)) {
                    status = 401;
                    return "unknown access token\n";
                }
                switch (endpoint) {
                    case "POST http://twitter.com/statuses/update.xml":
                        // Any text is stored, even empty, overlong or repeated text, whereas
                        // Twitter refuses a status over 140 characters or a duplicate of a recent
                        // one.
                        var tweet = new Status(this.statuses.Count + 1, parameters["status"] ?? string.Empty, token.User, this.FindUser);
                        this.statuses.Add(tweet);
                        lock (this.streams) {
                            foreach (var stream in this.streams.Where(s => s.Matches(tweet))) {
                                stream.Lines.Add(stream.Format(tweet));
                            }
                        }
                        return tweet.ToXml().ToString();
                    case "GET http://twitter.com/statuses/home_timeline.xml":
                        // count is not capped and every user's statuses are listed, whereas
                        // Twitter returns at most 200, only from the user and the accounts they
                        // follow.
                        var count = int.Parse(parameters["count"] ?? "20");
                        return new XElement("statuses", new XAttribute("type", "array"), this.statuses.AsEnumerable().Reverse().Take(count).Select(s => s.ToXml())).ToString();
                }
            }
            switch (endpoint) {
                case "POST http://stream.twitter.com/1/statuses/filter.json":
                    // Any number of streams may be open at once, whereas Twitter allows one
                    // standing connection per account.
                    var track = (parameters["track"] ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(phrase => phrase.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).ToArray();
                    var follow = (parameters["follow"] ?? string.Empty).Split(',');
                    if (parameters["track"] == null && parameters["follow"] == null && parameters["locations"] == null) {
                        status = 406;
                        return "track, follow or locations is needed\n";
                    }
                    // The stand-in's statuses have no place, so locations matches none.
                    this.Listen(context, new Stream() {
                        Matches = s => track.Any(words => words.All(word => s.Text.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0)) || follow.Contains(s.User.Id.ToString()),
                        Format = s => s.ToJson(),
                    });
                    return null;
                case "POST http://stream.twitter.com/1/statuses/sample.xml":
                    this.Listen(context, new Stream() { Matches = s => true, Format = s => s.ToXml().ToString(SaveOptions.DisableFormatting) });
                    return null;
            }
            status = 404;
            return "not found\n";
        }

        /// <summary>
        /// Keeps the response open, writing each status that the stream takes as one line, and a
        /// blank line every 30 s, until the client goes away or the server stops.
        /// </summary>
        private void Listen(HttpListenerContext context, Stream stream) {
            lock (this.streams) {
                this.streams.Add(stream);
            }
            Log(context.Request, 200);
            try {
                context.Response.SendChunked = true;
                var output = context.Response.OutputStream;
                // The first blank line sends the headers at once.
                var line = string.Empty;
                while (!stream.Lines.IsAddingCompleted) {
                    var bytes = Encoding.UTF8.GetBytes(line + "\r\n");
                    output.Write(bytes, 0, bytes.Length);
                    output.Flush();
                    if (!stream.Lines.TryTake(out line, TimeSpan.FromSeconds(30))) {
                        line = string.Empty;
                    }
                }
            }
            catch (Exception) {
                // The client went away.
            }
            finally {
                lock (this.streams) {
                    this.streams.Remove(stream);
                }
                context.Response.Abort();
            }
        }
    }
}
