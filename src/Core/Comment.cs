/*
 * One comment as a service read it: number, time, body lines, the service's raw fields, type flags
 * and a caller tag, all set only by the constructor.
 */
namespace Ixrodor.Providers {
    using System;

    public class Comment {
        public Comment(int number, DateTime time, string[] body, string[] data, CommentType type, object tag) {
            this.Number = number;
            this.Time = time;
            this.Body = body;
            this.Data = data;
            this.Type = type;
            this.Tag = tag;
        }

        public int Number { get; private set; }

        public DateTime Time { get; private set; }

        public string[] Body { get; private set; }

        /// <summary>
        /// The service's own fields, which its ExtractCommentContentsImpl reads.
        /// </summary>
        public string[] Data { get; private set; }

        /// <summary>
        /// Bit flags, so one value can combine several kinds; Program tests only the Error bit.
        /// </summary>
        public CommentType Type { get; private set; }

        public object Tag { get; private set; }
    }
}
