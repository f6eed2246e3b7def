/*
 * Models a scheduled notice and decides whether it should show at a given instant. IsValidAt
 * converts the UTC instant into the notice's own time zone, applies the weekly day filter, then
 * checks a daily window that may wrap past midnight. ScheduleLabel renders the same defaults as
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LauncherDashboard.Models;

public sealed class NoticeItem
{
    public int Id { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public string Type { get; set; } = "diario";
    public string Timezone { get; set; } = "America/Sao_Paulo";
    public int Priority { get; set; }
    public bool IsActive { get; set; }
    public TimeSpan? StartTime { get; set; }
    public TimeSpan? EndTime { get; set; }
    public IReadOnlyList<DayOfWeek> DaysOfWeek { get; set; } = Array.Empty<DayOfWeek>();

    public bool IsValidAt(DateTime utcNow)
    {
        if (!IsActive)
        {
            return false;
        }

        var localNow = ToNoticeLocalTime(utcNow);
        // Days are checked only for "semanal" notices that have a non-empty list; an empty list
        // allows every day, and other types ignore the list.
        if (Type.Equals("semanal", StringComparison.OrdinalIgnoreCase) &&
            DaysOfWeek.Count > 0 &&
            !DaysOfWeek.Contains(localNow.DayOfWeek))
        {
            return false;
        }

        if (StartTime is null && EndTime is null)
        {
            return true;
        }

        var time = localNow.TimeOfDay;
        var start = StartTime ?? TimeSpan.Zero;
        // A missing start means midnight and a missing end means 23:59, so setting only one bound
        // still gives a window. Both bounds are inclusive.
        var end = EndTime ?? (TimeSpan.FromHours(23) + TimeSpan.FromMinutes(59));

        if (start <= end)
        {
            return time >= start && time <= end;
        }

        // A start later than the end means the window wraps midnight: with 22:00–02:00, 23:30 and
        // 01:00 pass but 12:00 does not.
        return time >= start || time <= end;
    }

    private DateTime ToNoticeLocalTime(DateTime utcNow)
    {
        try
        {
            var tz = TimeZoneInfo.FindSystemTimeZoneById(Timezone);
            return TimeZoneInfo.ConvertTimeFromUtc(utcNow, tz);
        }
        catch
        {
            // When the zone id is unknown or the conversion fails, the check goes on with the UTC
            // time instead of throwing.
            return utcNow;
        }
    }

    public string ScheduleLabel
    {
        get
        {
            var dayLabel = Type.Equals("semanal", StringComparison.OrdinalIgnoreCase)
                ? "Semanal"
                : "Diário";
            return $"{dayLabel} • {BuildWindowLabel()}";
        }
    }

    private string BuildWindowLabel()
    {
        if (StartTime is null && EndTime is null)
        {
            return "todo o dia";
        }

        var start = StartTime ?? TimeSpan.Zero;
        var end = EndTime ?? (TimeSpan.FromHours(23) + TimeSpan.FromMinutes(59));
        // Uses the same defaults as IsValidAt, so a start of 08:30 with no end shows "08:30 -
        // 23:59".
        return $"{start:hh\\:mm} - {end:hh\\:mm}";
    }
}
