using System;

namespace Aldator.ConnectMobile4.Diary
{
    public static class DateTimeRounding
    {
        /// <summary>
        /// Rounds to the nearest whole step of the given number of minutes from midnight, e.g. with
        /// 15: 10:07 gives 10:00 and 10:08 gives 10:15; seconds are dropped.
        /// </summary>
        public static DateTime RoundDateTime(this DateTime dateTime, int minutes)
        {
            DateTime minute = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, 0, dateTime.Kind);
            int minutesIntoDay = (int)minute.TimeOfDay.TotalMinutes;
            int rounded = (int)Math.Round(minutesIntoDay / (double)minutes, MidpointRounding.AwayFromZero) * minutes;
            return minute.Date.AddMinutes(rounded);
        }
    }
}
