namespace Ixrodor.Providers {
    using System;

    /// <summary>
    /// Reads the comments of one article. Each GetNewCommentsImpl call hands the comments that
    /// came since the last call to the handler.
    /// </summary>
    public abstract class ArticleReader : IDisposable {
        public abstract void Dispose();

        public abstract void Reset();

        public abstract void GetNewCommentsImpl<T>(CommentArchiveHandler<T> handler, T state);
    }
}
