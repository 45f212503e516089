namespace Ixrodor.Providers {
    /// <summary>
    /// A session that posts a comment to an article. No service in this program posts.
    /// </summary>
    public abstract class PostingSession {
    }
}
