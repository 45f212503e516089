/*
 * Both properties pass straight through to DateTime.Now and DateTime.UtcNow, with no offset or
 * caching.
 */
namespace Ixrodor {
    using System;

    /// <summary>
    /// The program's clock.
    /// </summary>
    public static class Chronos {
        public static DateTime Now {
            get { return DateTime.Now; }
        }

        public static DateTime UtcNow {
            get { return DateTime.UtcNow; }
        }
    }
}
