using System;

namespace ZENRAVIA.Server.Times
{
    /// <summary>
    /// Unix time (whole seconds since 1970-01-01 UTC) as the client and the server share it: stamps
    /// of events, expiry and completion times are all kept in it.
    /// </summary>
    public static class TimeManager
    {
        public static readonly DateTime originTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static int getUnixTime()
        {
            return convertDateTimeToUnixTime(DateTime.UtcNow);
        }

        /// <summary>
        /// A local or unspecified time is taken as UTC only when its kind says so; a local time is
        /// converted to UTC first.
        /// </summary>
        public static int convertDateTimeToUnixTime(DateTime dateTime)
        {
            if (dateTime.Kind == DateTimeKind.Local)
            {
                dateTime = dateTime.ToUniversalTime();
            }
            return (int)Math.Floor((dateTime - originTime).TotalSeconds);
        }

        public static DateTime getDateTimeFromUnixTime(long unixTime)
        {
            return originTime.AddSeconds(unixTime);
        }

        public static DateTime getLocalDateTimeFromUnixTime(long unixTime)
        {
            return getDateTimeFromUnixTime(unixTime).ToLocalTime();
        }

        public static int getFutureTimeFromSeconds(double seconds)
        {
            return getUnixTime() + (int)seconds;
        }

        public static int getFutureTimeFromMinutes(double minutes)
        {
            return getFutureTimeFromSeconds(minutes * 60);
        }

        public static string getDateTimeString(DateTime dateTime)
        {
            return dateTime.ToString("dd.MM.yyyy HH:mm");
        }
    }
}
