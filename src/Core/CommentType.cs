/*
 * Comment kinds as bit flags, so one comment can carry several.
 */
namespace Ixrodor.Providers {
    using System;

    [Flags]
    public enum CommentType {
        Normal = 1,
        Verified = 2,
        Error = 4,
    }
}
