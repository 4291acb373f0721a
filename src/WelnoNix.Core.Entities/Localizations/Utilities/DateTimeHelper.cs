#nullable disable
using System.Diagnostics.CodeAnalysis;

namespace WelnoNix.Core.Entities.Localizations.Utilities;
[ExcludeFromCodeCoverage]
public static class DateTimeHelper
{
    /// <summary>
    /// Until Initialize runs, local time equals UTC. This is shared by all callers.
    /// </summary>
    private static TimeZoneInfo TimeZone = TimeZoneInfo.Utc;

    public static void Initialize(TimeZoneInfo timeZone)
    {
        TimeZone = timeZone;
    }

    public static DateTime GetLocalTime(DateTime utcDateTime)
    {
        // Throws when utcDateTime.Kind is Local. Unspecified is treated as UTC.
        return TimeZoneInfo.ConvertTimeFromUtc(utcDateTime, TimeZone);
    }

    public static DateTime GetUtcNow()
    {
        return DateTime.UtcNow;
    }

    public static DateTime GetLocalNow()
    {
        return GetLocalTime(DateTime.UtcNow);
    }
}
