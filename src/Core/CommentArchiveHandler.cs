/*
 * Callback for a batch of comments or an error, with the caller's state handed back.
 */
namespace Ixrodor.Providers {
    using System;

    public delegate void CommentArchiveHandler<T>(CommentArchive archive, Exception error, T state);
}
