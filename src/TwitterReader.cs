/*
 * Streams filtered statuses into comment archives. The constructor reads track, follow, locations
 * and languages from the query of the article's web URL and starts a background thread. ReadStream
 * connects, pushes each JSON line or each reportable error into a concurrent queue, and reconnects
 * after back-off waits. GetNewCommentsImpl, called from another thread, drains the queue, turns
 * each status into a Comment with its entities expanded and its lines split, and passes the batch
 * to the handler. DisposeImpl interrupts the thread and waits up to three seconds.
 */
namespace Ixrodor.Providers.Twitter {
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Web.Script.Serialization;
    using Ixrodor.Providers.Twitter.Json;

    internal class TwitterReader : ArticleReaderBase {
        private readonly ArticleDesc desc;

        /// <summary>
        /// One queued item: either the raw JSON text of a status or an exception to report, stamped
        /// with the UTC time it was queued.
        /// </summary>
        private struct Status {
            public DateTime Time;
            public string Text;
            public Exception Exception;
        }

        /// <summary>
        /// The only channel between the reader thread, which enqueues, and GetNewCommentsImpl,
        /// which dequeues.
        /// </summary>
        private readonly ConcurrentQueue<Status> queue = new ConcurrentQueue<Status>();
        /// <summary>
        /// Network errors and HTTP errors keep separate back-off chains; both reset on every
        /// successful connection.
        /// </summary>
        private readonly TwitterBackOffAlgorithm networkErrorBackOff = TwitterBackOffAlgorithm.CreateForNetworkError();
        private readonly TwitterBackOffAlgorithm httpErrorBackOff = TwitterBackOffAlgorithm.CreateForHttpError();
        private TimeSpan ClockDiff = TimeSpan.Zero;

        private readonly string track;
        private readonly string follow;
        private readonly string locations;
        private readonly string[] languages;
        private readonly Thread thread;

        private static readonly string[] TWITTER_LINE_SPLITTER = new[] { "\r\n", "\n", "\r" };

        public TwitterReader(ArticleDesc desc) {
            this.desc = desc;
            var query = HttpUtility.ParseQueryString(this.desc.WebEntityUrl.Query);
            this.track = query["track"];
            this.follow = query["follow"];
            this.locations = query["locations"];
            // A missing or empty languages parameter gives an empty list, which accepts every
            // language.
            this.languages = (query["languages"] ?? string.Empty).Split(',')
                .Select(lang => lang.Trim()).Where(lang => lang.Length > 0).ToArray();
            // The thread starts at once, so statuses may be queued before the first call to
            // GetNewCommentsImpl.
            this.thread = new Thread(ReadStream);
            this.thread.Name = "Twitter:Read";
            this.thread.Start();
        }

        protected override void DisposeImpl() {
            // Interrupt wakes the thread if it is sleeping or waiting, with a
            // ThreadInterruptedException that ReadStream swallows so the thread ends quietly. Join
            // gives up after three seconds.
            this.thread.Interrupt();
            this.thread.Join(TimeSpan.FromSeconds(3.0));
        }

        private void ReadStream() {
            Thread.CurrentThread.IsBackground = true;
            try {
                var client = TwitterService.CreateClient();
                if (client == null) {
                    // Without credentials, a fake status is pushed every second until disposal, as
                    // the JSON that the consumer's deserializer reads.
                    while (!this.Disposed) {
                        Status error = new Status();
                        // created_at is written in the same format that GetNewCommentsImpl parses,
                        // so the message goes through the normal status path.
                        error.Text = new JavaScriptSerializer().Serialize(new TwitterStatusInfo() { created_at = Chronos.Now.ToInvariantString("ddd MMM dd HH:mm:ss zz00 yyyy"), id = 99999999999, text = "USERNAME and/or PASSWORD are not set!!", user = new TwitterUserInfo() { name = "Ixrodor", screen_name = "Ixrodor" } });
                        error.Time = Chronos.UtcNow;
                        this.queue.Enqueue(error);
                        Thread.Sleep(1000);
                    }
                    return;
                }
                int sleepTime = 0;
                while (!this.Disposed) {
                    try {
                        // A returned response means the connection succeeded, so both back-off
                        // chains and the pending wait are reset before reading.
                        using (var response = client.ListenFilteredStatus(this.track, this.follow, this.locations)) {
                            this.networkErrorBackOff.RespondSuccess();
                            this.httpErrorBackOff.RespondSuccess();
                            sleepTime = 0;
                            var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                            string json;
                            // Reads one status per line until the stream ends or the reader is
                            // disposed. Disposed is only checked between lines, so a read that
                            // blocks holds off shutdown until it returns.
                            while (!this.Disposed && (json = reader.ReadLine()) != null) {
                                if (!string.IsNullOrEmpty(json)) {
                                    Status status = new Status();
                                    status.Text = json;
                                    status.Time = Chronos.UtcNow;
                                    this.queue.Enqueue(status);
                                }
                            }
                            response.Close();
                        }
                    }
                    catch (IOException) {
                        // Stream and socket failures count as network errors and are never queued,
                        // so the user does not see them.
                        sleepTime = this.networkErrorBackOff.RespondError();
                    }
                    catch (SocketException) {
                        sleepTime = this.networkErrorBackOff.RespondError();
                    }
                    catch (WebException ex) {
                        // Timeouts use the network chain, and every other web error uses the HTTP
                        // chain. RespondError has already raised ChainCount when the cases below
                        // read it.
                        sleepTime = ex.Status == WebExceptionStatus.Timeout ? this.networkErrorBackOff.RespondError() : this.httpErrorBackOff.RespondError();
                        var httpWebResponse = ex.Response as HttpWebResponse;
                        // Each case writes a user-facing message into HelpLink, which
                        // GetNewCommentsImpl shows as the second line of the error comment.
                        // Setting ex to null keeps the error out of the queue.
                        switch (ex.Status) {
                            case WebExceptionStatus.ProtocolError: {
                                    if (httpWebResponse != null) {
                                        // Y!twitter エンジニア曰く、420 UNKNOWN というステータスは
                                        // "You're making too many login attempts" とのエラーに対して
                                        // ステータスコード上設定されるものであり、そのような経験則がある。
                                        // http://groups.google.com/group/twitter-development-talk/msg/7dc2ec306e7ff705
                                        if (httpWebResponse.StatusCode == (HttpStatusCode)420) { // 420 UNKNOWN
                                            ex.HelpLink = "エラー：アカウントのログイン回数が多すぎます。";
                                        }
                                        else if (!string.IsNullOrWhiteSpace(httpWebResponse.StatusDescription)) {
                                            // いやこの分岐パターンはもしかしたら永久に到達しないかもしれない。
                                            // ".NET Framework (2.0 SP1)においては、HTTPステータスコードは直接的には、"
                                            // "200で成功,503でサーバエラー,407でプロキシエラく,他は全部不明なプロトコルエラー"、"
                                            // "のたった４種類しか最後まで判断に使われない。"
                                            // http://codezine.jp/article/detail/3569
                                            ex.HelpLink = string.Format("HTTPエラー：{0} ({1})", httpWebResponse.StatusDescription, httpWebResponse.StatusCode);
                                        }
                                        else {
                                            ex.HelpLink = string.Format("HTTPエラー：STATUS CODE {0}", httpWebResponse.StatusCode);
                                        }
                                    }
                                    else {
                                        ex.HelpLink = "不明な ProtocolError が発生しました。";
                                    }
                                    break;
                                }
                            case WebExceptionStatus.ServerProtocolViolation:
                            case WebExceptionStatus.RequestProhibitedByCachePolicy:
                            case WebExceptionStatus.RequestProhibitedByProxy:
                                // HelpLink is cleared first, then filled with a 401 notice or with
                                // the server's response body.
                                ex.HelpLink = string.Empty;
                                if (httpWebResponse != null && httpWebResponse.StatusCode == HttpStatusCode.Unauthorized) {
                                    ex.HelpLink = "認証が拒否されました。Ixrodor が連携アプリとして登録されているか、または他にストリームAPIを使用するTwitterクライアントが動作していないか確認してください。";
                                }
                                else {
                                    // Reading the body can fail, for instance when ex.Response is
                                    // null; any such failure leaves HelpLink empty.
                                    try {
                                        using (var reader = new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8)) {
                                            ex.HelpLink = "応答データ: " + reader.ReadToEnd();
                                        }
                                    }
                                    catch {
                                    }
                                }
                                // The HTTP chain is 1 on the first such error after a success, so
                                // that error is hidden; only the second in a row and later ones
                                // are queued.
                                if (this.httpErrorBackOff.ChainCount < 2) {
                                    ex = null;
                                }
                                break;
                            case WebExceptionStatus.Timeout:
                                // A timeout counts against the network chain. Unless that chain has
                                // reached 3, the timeout is not shown.
                                if (this.networkErrorBackOff.ChainCount >= 3) {
                                    // The chain also counts IO and socket errors, so a timeout
                                    // that follows two of them is already shown.
                                    ex.HelpLink = "サーバとの通信がタイムアウトしました";
                                }
                                else {
                                    ex = null;
                                }
                                break;
                            default:
                                ex.HelpLink = "不明なエラーです：" + ex.Status;
                                break;
                        }
                        if (ex != null) {
                            Status error = new Status();
                            error.Time = Chronos.UtcNow;
                            error.Exception = ex;
                            this.queue.Enqueue(error);
                        }
                    }
                    // Sleeps sleepTime/1000 + 1 whole seconds, checking Disposed each second. A
                    // wait of 0 or 250 ms gives one second, and 10000 gives eleven. So even a
                    // stream that ends normally waits one second before reconnecting.
                    for (int j = 0; j * 1000 <= sleepTime; j++) {
                        if (this.Disposed) return;
                        Thread.Sleep(1000);
                    }
                }
            }
            catch (ThreadInterruptedException) {
            }
        }

        private static readonly Regex reHtmlTag = new Regex("<[^>]+>", RegexOptions.Compiled | RegexOptions.ExplicitCapture);
        private static readonly Regex reHashTag = new Regex("(?<=[^ ]) +#(\\w|_)+|#(\\w|_)+ +(?=[^ ])", RegexOptions.Compiled | RegexOptions.ExplicitCapture);

        /// <summary>
        /// One span of the status text to replace. Indices holds the start and the index just past
        /// the end in the original text, and Text is the replacement. URLs use their expanded URL;
        /// when that is null the span is kept. Hashtags use an empty string, so they are removed.
        /// Mentions become @ plus the screen name.
        /// </summary>
        private struct ReplaceInfo : IComparable<ReplaceInfo> {
            private int[] Indices;
            public string Text;

            public ReplaceInfo(TwitterUrlEntity entity) {
                this.Indices = entity.indices;
                this.Text = entity.expanded_url;
            }

            public ReplaceInfo(TwitterHashtagEntity entity) {
                this.Indices = entity.indices;
                this.Text = string.Empty;
            }

            public ReplaceInfo(TwitterUserMentionEntity entity) {
                this.Indices = entity.indices;
                this.Text = "@" + entity.screen_name;
            }

            public int StartIndex {
                get { return Indices[0]; }
            }

            public int NextIndex {
                get { return Indices[1]; }
            }

            public int Length {
                get { return Indices[1] - Indices[0]; }
            }

            /// <summary>
            /// Orders spans by start, so they can be replaced left to right with a running offset.
            /// </summary>
            public int CompareTo(ReplaceInfo other) {
                return this.StartIndex.CompareTo(other.StartIndex);
            }
        }

        /// <summary>
        /// Only maxCommentId is cleared; readCount keeps counting, so comment numbers continue
        /// after a reset.
        /// </summary>
        public override void Reset() {
            this.maxCommentId = 0;
        }

        private long maxCommentId;
        private int readCount;

        /// <summary>
        /// Drains everything queued so far and calls the handler once with the batch, which is
        /// empty when nothing was queued.
        /// </summary>
        public override void GetNewCommentsImpl<T>(CommentArchiveHandler<T> handler, T state) {
            var archive = new CommentArchive();
            Status status;
            while (this.queue.TryDequeue(out status)) {
                // An error item becomes a two-line error comment: the exception message, then the
                // HelpLink text set in ReadStream.
                if (status.Exception != null) {
                    var time = status.Time.ToUniversalTime();
                    var item = new Comment(++this.readCount, time, new[] { "エラー: " + status.Exception.Message, status.Exception.HelpLink }, new[] { "Ixrodor", string.Empty, string.Empty, time.ToInvariantString("yyyy/MM/dd HH:mm:ss.FFF") }, CommentType.Error, null);
                    archive.Add(item);
                }
                else {
                    // A status that fails to parse or process is written to the console and
                    // dropped without producing a comment.
                    try {
                        var serializer = new JavaScriptSerializer();
                        var statusInfo = serializer.Deserialize<TwitterStatusInfo>(status.Text);
                        var id = statusInfo.id;
                        var userInfo = statusInfo.user;
                        // Statuses without a user, and retweets starting with "RT ", are skipped
                        // before maxCommentId is updated.
                        if (userInfo == null) continue;
                        var lang = userInfo.lang;
                        if (statusInfo.text.StartsWith("RT ")) continue;
                        var userScreenName = HttpUtility.HtmlDecode(userInfo.screen_name);
                        var userName = HttpUtility.HtmlDecode(userInfo.name);
                        var userUrl = HttpUtility.HtmlDecode(userInfo.url);
                        var entities = statusInfo.entities;
                        // The language test uses the user's lang field, compared
                        // case-insensitively; statuses filtered out here still advance
                        // maxCommentId.
                        if (this.languages.Length == 0 || this.languages.Contains(lang, StringComparer.OrdinalIgnoreCase)) {
                            var replaceCandidates = new System.Collections.Generic.List<ReplaceInfo>();
                            if (entities != null) {
                                var urls = entities.urls;
                                var hashTags = entities.hashtags;
                                var userMentions = entities.user_mentions;
                                if (urls != null) {
                                    replaceCandidates.AddRange(urls.Select(url => new ReplaceInfo(url)));
                                }
                                if (hashTags != null) {
                                    replaceCandidates.AddRange(hashTags.Select(tag => new ReplaceInfo(tag)));
                                }
                                if (userMentions != null) {
                                    replaceCandidates.AddRange(userMentions.Select(mention => new ReplaceInfo(mention)));
                                }
                                replaceCandidates.Sort();
                            }
                            // The format expects a four-digit offset whose last two digits are
                            // zero: zz reads the signed hours, such as "+09" from "+0900", and 00
                            // is matched literally.
                            var date = InvariantDateTime.ParseExact(statusInfo.created_at, "ddd MMM dd HH:mm:ss zz00 yyyy", System.Globalization.DateTimeStyles.None).ToUniversalTime();
                            var text = statusInfo.text;
                            int offset = 0;
                            // Worked offset: replacing span [4, 10), length 6, with a 9-character
                            // text makes offset 3, so a later span [12, 20) is cut at 15 to 23 in
                            // the edited text. Spans with null Text are skipped.
                            foreach (var replaceInfo in replaceCandidates.Where(i => i.Text != null)) {
                                var first = text.Substring(0, offset + replaceInfo.StartIndex);
                                var last = text.Substring(offset + replaceInfo.NextIndex);
                                var middle = replaceInfo.Text;
                                // The inserted text is HTML-encoded because the whole text is
                                // HTML-decoded after the loop. The offset uses the encoded length,
                                // which is what sits in the text.
                                middle = HttpUtility.HtmlEncode(middle);
                                text = first + middle + last;
                                offset += middle.Length - replaceInfo.Length;
                            }
                            text = HttpUtility.HtmlDecode(text);
                            // Any run of two or more whitespace characters, line breaks included,
                            // becomes one space. A "\r\n" pair therefore turns into a space, while
                            // a single "\n" survives to split lines below.
                            text = Regex.Replace(text, "\\s\\s+", " ");
                            // Each remaining line break starts a new comment line. The attribute
                            // array carries the user name, user URL, screen name and the UTC time
                            // as text.
                            var item = new Comment(++this.readCount, date, text.Split(TWITTER_LINE_SPLITTER, StringSplitOptions.None), new[] { userName, userUrl, userScreenName, date.ToInvariantString("yyyy/MM/dd HH:mm:ss.FFF") }, CommentType.Normal, null);
                            archive.Add(item);
                        }
                        this.maxCommentId = id;
                    }
                    catch (Exception ex) {
                        Console.WriteLine(status.Text);
                        Console.WriteLine(ex);
                    }
                }
            }
            handler(archive, null, state);
        }
    }
}
