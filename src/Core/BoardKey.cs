/*
 * Identifies a board by its service and board name; ArticleKey adds the article.
 */
namespace Ixrodor.Providers {
    public class BoardKey {
        public BoardKey(Service service, string board) {
            this.Service = service;
            this.Board = board;
        }

        public Service Service { get; private set; }

        public string Board { get; private set; }
    }
}
