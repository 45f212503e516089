/*
 * Identifies one article by its service and board, which come from BoardKey, plus the article's
 * name.
 */
namespace Ixrodor.Providers {
    public class ArticleKey : BoardKey {
        public ArticleKey(Service service, string board, string article) : base(service, board) {
            this.Article = article;
        }

        public string Article { get; private set; }
    }
}
