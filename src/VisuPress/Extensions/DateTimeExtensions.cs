using System;
using System.Globalization;

namespace VisuPress.Extensions
{
    /// <summary>
    /// Extensions of <see cref="DateTime"/>.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The date and time as a sortable timestamp, for example "2024-10-23 14:05:09" (with milliseconds: "2024-10-23 14:05:09.123").
        /// </summary>
        /// <param name="dateTime">The date and time.</param>
        /// <param name="withMilliseconds">Whether the milliseconds are added.</param>
        public static string AsTimestampString(this DateTime dateTime, bool withMilliseconds)
        {
            return dateTime.ToString(withMilliseconds ? "yyyy-MM-dd HH:mm:ss.fff" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
