/*
 * Converts between Unix epoch offsets in seconds or milliseconds and DateTime values or UTC tick
 * counts. Every conversion is anchored on the UTC UnixEpoch constant, and results in local time
 * are converted from UTC using the current time zone.
 */
using System;

namespace SyvoNor.Utils
{
  public static class DateTimeUtils
  {
    public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    //   https://github.com/dotnet/corefx/blob/master/src/System.Runtime.Extensions/src/System/Convert.cs#L2210
    public static DateTime UnixEpochMillisToLocalTime(long milliseconds)
    {
      var utcTime = UnixEpoch.AddMilliseconds(milliseconds);
      return TimeZone.CurrentTimeZone.ToLocalTime(utcTime);
    }

    public static DateTime UnixEpochSecondsToLocalTime(long seconds)
    {
      var utcTime = UnixEpoch.AddSeconds(seconds);
      return TimeZone.CurrentTimeZone.ToLocalTime(utcTime);
    }

    //   The number of ticks that represent the date and time of the current
    //   System.DateTime object in Coordinated Universal Time (UTC).
    //   Range[UnixEpoch.Ticks, Int64.MaxValue]
    public static long UtcTicksToUnixEpochSeconds(long ticks)
    {
      // Ticks at or before the epoch give 0, and the cast truncates fractions, so 15,000,000 ticks
      // past the epoch (1.5 s) returns 1.
      return (long)TimeSpan.FromTicks(ticks > UnixEpoch.Ticks ? ticks - UnixEpoch.Ticks : 0).TotalSeconds;
    }

    public static long UtcTimeToUnixEpochMillis(DateTime utcDateTime)
    {
      // Kind is not checked, so a local DateTime would be off by its zone offset.
      return (long)(utcDateTime - UnixEpoch).TotalMilliseconds;
    }

    public static long UtcTimeToUnixEpochSeconds(DateTime utcDateTime)
    {
      return (long)(utcDateTime - UnixEpoch).TotalSeconds;
    }

    public static long UnixEpochSecondsToUtcTicks(long seconds)
    {
      var utcTime = UnixEpoch.AddSeconds(seconds);
      return utcTime.Ticks;
    }
    public static long GetCurrentUnixTimeStamp()
    {
      // The result is in milliseconds, not seconds.
      return UtcTimeToUnixEpochMillis(DateTime.UtcNow);
    }
  }
}
