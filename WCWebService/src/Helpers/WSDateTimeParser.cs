/*
 * Parses date strings in exactly two fixed invariant formats and checks whether a UTC time is
 * close to the current UTC time.
 */
using System;
using System.Globalization;

namespace WCWebService.Helpers
{
    static class WSDateTimeParser
    {
        private static readonly string[] _kDateFormat = new[]
        {
            "yyyy-MM-dd HH:mm:ss",
            "yyyy-MM-dd'T'HH:mm:ss"
        };

        public static bool TryParse(string dateText, out DateTime dateTime)
        {
            return DateTime.TryParseExact(dateText, _kDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime);
        }

        public static bool IsValidDateTime(this DateTime dtUTC, double allowdMinutes)
        {
            // Subtraction ignores DateTime.Kind, so the value must already be UTC. With 5 allowed
            // minutes, a value 3 minutes early or late passes, while exactly 5 minutes off fails.
            var diff = dtUTC - DateTime.UtcNow;
            var diffMinutes = Math.Abs(diff.TotalMinutes);
            return diffMinutes < allowdMinutes;
        }
    }
}
