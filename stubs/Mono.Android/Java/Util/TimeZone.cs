// Stand-in for Android: Java.Util.TimeZone, read from the machine's time zone data.
using System;

namespace Java.Util
{
    public class TimeZone : Java.Lang.Object
    {
        private readonly TimeZoneInfo m_zone;

        private TimeZone(TimeZoneInfo zone)
        {
            m_zone = zone;
        }

        public static TimeZone Default
        {
            get { return new TimeZone(TimeZoneInfo.Local); }
        }

        /// <summary>An id the machine does not know gives GMT, as in Java.</summary>
        public static TimeZone GetTimeZone(string id)
        {
            try
            {
                return new TimeZone(TimeZoneInfo.FindSystemTimeZoneById(id));
            }
            catch (Exception)
            {
                return new TimeZone(TimeZoneInfo.Utc);
            }
        }

        /// <summary>The zone's offset from UTC in milliseconds at the given UTC time (ms since 1970).</summary>
        public int GetOffset(long date)
        {
            DateTime utc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(date);
            return (int)m_zone.GetUtcOffset(utc).TotalMilliseconds;
        }
    }
}
