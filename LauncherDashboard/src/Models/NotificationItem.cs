/*
 * Holds a titled message that is stamped in UTC when created and shown as a local 24-hour HH:mm
 * time.
 */
using System;

namespace LauncherDashboard.Models;

public sealed class NotificationItem
{
    public string Title { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public string Timestamp => CreatedAt.ToLocalTime().ToString("HH:mm");
}
