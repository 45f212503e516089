namespace Ixrodor.Providers {
    /// <summary>
    /// A source of boards, shown in the board menu under its title.
    /// </summary>
    public abstract class Provider {
        public abstract string Title { get; }

        public void CreateBoardMenu(BoardMenuHandler handler) {
            this.CreateBoardMenuImpl(handler);
        }

        protected abstract void CreateBoardMenuImpl(BoardMenuHandler handler);
    }
}
