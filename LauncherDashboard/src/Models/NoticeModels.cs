/*
 * Declares the shapes of the JSON payloads the launcher reads: a notice feed, the combined
 * news-and-announcements response, guild mark file listings and a stored guild mark sync marker.
 * The types only hold data and parse nothing; times, dates and versions stay as plain strings.
 */
using System;
using System.Collections.Generic;

namespace LauncherDashboard.Models;

/// <summary>
/// Property names are the JSON fields' names, hence their mixed casing; renaming a property stops
/// it from binding.
/// </summary>
public sealed class DashboardNoticeResponse
{
    public bool Success { get; set; }
    public string server_time { get; set; } = string.Empty;
    public string timezone { get; set; } = string.Empty;
    public List<DashboardNoticeItem> Avisos { get; set; } = new();
}

public sealed class DashboardNoticeItem
{
    public int Id { get; set; }
    public string Titulo { get; set; } = string.Empty;
    public string Mensagem { get; set; } = string.Empty;
    /// <summary>
    /// Starts as true, so a deserializer that leaves this field unset yields an active item.
    /// </summary>
    public bool ativo { get; set; } = true;
    public int Prioridade { get; set; }
    public string tipo { get; set; } = "diario";
    public string hora_inicio { get; set; } = string.Empty;
    public string hora_fim { get; set; } = string.Empty;
    /// <summary>
    /// Kept as plain integers here; these types do no conversion to DayOfWeek.
    /// </summary>
    public List<int> dias_semana { get; set; } = new();
}

public sealed class DashboardNews
{
    public int id { get; set; }
    public string title { get; set; } = "";
    public string url { get; set; } = "";
}

public sealed class DashboardResponse
{
    public bool success { get; set; }
    public List<DashboardNews> news { get; set; } = new();
    public List<DashboardAlert> announcements { get; set; } = new();
}

public sealed class DashboardAlert
{
    public int id { get; set; }
    /// <summary>
    /// The view model raises a notification only for announcements with a priority of 8 or more.
    /// </summary>
    public int priority { get; set; }
    public string title { get; set; } = "";
    public string message { get; set; } = "";
    /// <summary>
    /// The view model joins this with id to form a notification key, so a new revision of the same
    /// announcement counts as unseen.
    /// </summary>
    public string revision { get; set; } = "";
}

public sealed class GuildMarkApiResponse
{
    public bool Success { get; set; }
    public string Version { get; set; } = string.Empty;
    public string base_url { get; set; } = string.Empty;
    public List<GuildMarkFileItem> Files { get; set; } = new();
}

public sealed class GuildMarkFileItem
{
    public string Name { get; set; } = string.Empty;
    public long Size { get; set; }
    public string updated_at { get; set; } = string.Empty;
}

public sealed class GuildMarkSyncState
{
    public string Version { get; set; } = string.Empty;
    public string last_sync { get; set; } = string.Empty;
}
