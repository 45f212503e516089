/*
 * A board menu entry that cannot be changed after construction: service, description, display
 * title and a caller tag; Program's menu prints the title and the description's board.
 */
namespace Ixrodor.Providers {
    public class BoardInfo {
        public BoardInfo(Service service, BoardDesc desc, string title, object tag) {
            this.Service = service;
            this.Desc = desc;
            this.Title = title;
            this.Tag = tag;
        }

        public Service Service { get; private set; }

        public BoardDesc Desc { get; private set; }

        public string Title { get; private set; }

        public object Tag { get; private set; }
    }
}
