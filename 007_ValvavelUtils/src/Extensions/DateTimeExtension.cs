using System;

namespace Valvavel.Utils.Extensions
{
    /// <summary>
    /// A set of extension methods for DateTime
    /// </summary>
    public static class DateTimeExtension
    {
        /// <summary>
        /// Returns a modified value, where the time of day is change while not modifying the date
        /// </summary>
        /// <param name="dateTime">Gets the original DateTime.</param>
        /// <param name="timeOfDay">Gets the new time.</param>
        /// <returns>Based on dateTime with a new time component</returns>
        public static DateTime ChangeTime(DateTime dateTime, TimeSpan timeOfDay)
        {
            // Only the hour, minute, second and millisecond parts of timeOfDay are used. Days and
            // ticks below one millisecond are dropped, so 1.02:00 becomes 02:00 on the same date,
            // and the original Kind is kept.
            return new DateTime(dateTime.Year,
              dateTime.Month,
              dateTime.Day,
              timeOfDay.Hours,
              timeOfDay.Minutes,
              timeOfDay.Seconds,
              timeOfDay.Milliseconds,
              dateTime.Kind);
        }
    }
}
