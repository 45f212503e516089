/*
 * Holds the author fields a service extracts from one comment (name, mail, id and post time), kept
 * together with that comment.
 */
namespace Ixrodor.Providers {
    using System;

    public class CommentContents {
        public CommentContents(Comment comment, string name, string mail, string id, DateTime postTime) {
            this.Comment = comment;
            this.Name = name;
            this.Mail = mail;
            this.Id = id;
            this.PostTime = postTime;
        }

        public Comment Comment { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// A mail address, or a URL where the service gives one.
        /// </summary>
        public string Mail { get; private set; }

        public string Id { get; private set; }

        /// <summary>
        /// Program calls ToLocalTime on this before printing; a value of Kind Local stays as it is,
        /// and any other is taken as UTC.
        /// </summary>
        public DateTime PostTime { get; private set; }
    }
}
