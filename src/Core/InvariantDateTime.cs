namespace Ixrodor {
    using System;
    using System.Globalization;

    /// <summary>
    /// Date parsing and formatting in the invariant culture, whatever the user's culture is.
    /// </summary>
    public static class InvariantDateTime {
        public static DateTime ParseExact(string s, string format, DateTimeStyles styles) {
            return DateTime.ParseExact(s, format, CultureInfo.InvariantCulture, styles);
        }

        public static string ToInvariantString(this DateTime time, string format) {
            return time.ToString(format, CultureInfo.InvariantCulture);
        }
    }
}
