namespace Ixrodor.Providers {
    /// <summary>
    /// Marks the reader disposed before DisposeImpl runs, so a reading thread can watch Disposed.
    /// A second Dispose does nothing.
    /// </summary>
    public abstract class ArticleReaderBase : ArticleReader {
        private volatile bool disposed;

        protected bool Disposed {
            get { return this.disposed; }
        }

        public override void Dispose() {
            if (this.disposed) return;
            this.disposed = true;
            this.DisposeImpl();
        }

        protected abstract void DisposeImpl();
    }
}
