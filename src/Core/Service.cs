/*
 * Base for comment services, with a static registry. Register replaces the whole list. ParseUrl
 * walks that list in order and offers a URL to each service whose Hosts holds the URL's host,
 * stopping when one ParseUrlImpl accepts it. Public methods forward reader creation and comment
 * extraction to the protected Impl methods that each service supplies.
 */
namespace Ixrodor.Providers {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// One comment service. The start registers the services it composed, and ParseUrl hands a
    /// URL to the first of them that takes it.
    /// </summary>
    public abstract class Service {
        /// <summary>
        /// Stays empty until Register runs, so ParseUrl finds no service before then.
        /// </summary>
        private static Service[] registered = new Service[0];

        public static void Register(IEnumerable<Service> services) {
            // Swaps in a new array instead of editing the old one, so a ParseUrl loop already
            // running keeps the list it started with; later changes to the source sequence are not
            // seen.
            Service.registered = services.ToArray();
        }

        public static Service ParseUrl(string url, out BoardDesc? bdesc, out ArticleDesc? adesc) {
            Uri location;
            if (Uri.TryCreate(url, UriKind.Absolute, out location)) {
                foreach (var service in Service.registered) {
                    // Contains compares exactly and case-sensitively, so each Hosts entry must
                    // match Uri.Host, which is lowercase for http URLs. A service whose host
                    // matches but whose ParseUrlImpl returns false passes the URL on to the next
                    // service.
                    if (service.Hosts.Contains(location.Host) && service.ParseUrlImpl(location, out bdesc, out adesc)) {
                        return service;
                    }
                }
            }
            // Reached for a non-absolute URL or when no service accepts it; any values a refusing
            // service set are cleared here.
            bdesc = null;
            adesc = null;
            return null;
        }

        public abstract string Domain { get; }

        public abstract string[] Hosts { get; }

        public abstract int CommentCountLimit { get; }

        public abstract bool NeedScheduling { get; }

        public abstract int MaximumReadParallelism { get; }

        public abstract TimeSpan MinimumReadInterval { get; }

        public abstract TimeSpan MaximumReadInterval { get; }

        public ArticleReader CreateArticleReader(ArticleDesc desc, bool realtime) {
            return this.CreateArticleReaderImpl(desc, realtime);
        }

        public CommentContents ExtractCommentContents(ArticleKey articleKey, Comment comment) {
            return this.ExtractCommentContentsImpl(articleKey, comment);
        }

        protected abstract bool ParseUrlImpl(Uri location, out BoardDesc? bdesc, out ArticleDesc? adesc);

        protected abstract void CreateArticleMenuImpl(BoardDesc desc, ArticleMenuHandlerRaw handler);

        protected abstract ArticleReader CreateArticleReaderImpl(ArticleDesc desc, bool realtime);

        protected abstract ArticleReader CreateArticleReaderImpl(Stream stream);

        protected abstract CommentType CheckCommentTypeImpl(int number, string[] body, string[] data);

        protected abstract CommentContents ExtractCommentContentsImpl(ArticleKey articleKey, Comment comment);

        protected abstract PostingSession CreatePostingSessionImpl(ArticleDesc desc, string author, string mailto, string[] body);
    }
}
