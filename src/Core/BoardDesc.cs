/*
 * Names one board by its key plus its domain and board strings; it is the board-level counterpart
 * of ArticleDesc.
 */
namespace Ixrodor.Providers {
    public struct BoardDesc {
        public BoardKey Key;
        public string Domain;
        public string Board;

        public static BoardDesc Create(BoardKey key, string domain, string board) {
            return new BoardDesc() { Key = key, Domain = domain, Board = board };
        }
    }
}
