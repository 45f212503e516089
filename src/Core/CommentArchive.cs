/*
 * A batch of comments, held in a plain List with nothing added.
 */
namespace Ixrodor.Providers {
    using System.Collections.Generic;

    public class CommentArchive : List<Comment> {
    }
}
