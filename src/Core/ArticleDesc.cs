/*
 * Names one article by its service key plus the domain, board and article strings that
 * WebEntityUrl joins into a web address.
 */
namespace Ixrodor.Providers {
    using System;

    public struct ArticleDesc {
        public ArticleKey Key;
        public string Domain;
        public string Board;
        public string Article;

        public static ArticleDesc Create(ArticleKey key, string domain, string board, string article) {
            return new ArticleDesc() { Key = key, Domain = domain, Board = board, Article = article };
        }

        /// <summary>
        /// http://{domain}/{board}/{article}; a query in the article's name stays the URL's query.
        /// </summary>
        public Uri WebEntityUrl {
            // The three strings are inserted unescaped; a result that is not a valid absolute URI
            // makes the Uri constructor throw UriFormatException.
            get { return new Uri(string.Format("http://{0}/{1}/{2}", this.Domain, this.Board, this.Article)); }
        }
    }
}
