/*
 * Holds one game client's session for the connection list and turns its raw state string, start
 * time and hit points into display text.
 */
using System;

namespace LauncherDashboard.Models;
public sealed class ConnectionSlot {
    public int Index { get; set; }
    public uint ProcessId { get; set; }
    public string Nickname { get; set; } = "";
    public string ClassName { get; set; } = "";
    public string State { get; set; } = "login";
    public bool IsOnline { get; set; }
    public int Level { get; set; }
    public long Hp { get; set; }
    public long MaxHp { get; set; }
    public DateTime StartedUtc { get; set; }
    public DateTime LastUpdateUtc { get; set; }
    public string DisplayName => string.IsNullOrWhiteSpace(Nickname)
    ? "WYD Rogue · aguardando personagem"
    : Nickname;
    /// <summary>
    /// Only "in_game" and "character_selection" get their own text. Any other state, including the
    /// default "login", falls through to the access-screen text, and StatusLabel branches the same
    /// way.
    /// </summary>
    public string Description => State == "in_game"
    ? $"{ClassName} · Nível {Level}"
    : State == "character_selection"
        ? "Seleção de personagem"
        : "Tela de acesso";
    /// <summary>
    /// Counts whole hours past a day too: 25h03m shows as 25:03:00.
    /// </summary>
    public string Elapsed { get { var elapsed = DateTime.UtcNow - StartedUtc; return $"{(int)elapsed.TotalHours:00}:{elapsed:mm\\:ss}"; } }
    public string StatusLabel => State == "in_game" ? "NO REINO" : State == "character_selection" ? "CONECTADO" : "ACESSANDO";
    /// <summary>
    /// Clamped to 0–100 and zero when MaxHp is not positive: Hp 750 of 1000 gives 75, Hp 1200 of
    /// 1000 gives 100, and MaxHp 0 gives 0.
    /// </summary>
    public double HpPercent => MaxHp > 0 ? Math.Max(0, Math.Min(100.0, 100.0 * Hp / MaxHp)) : 0;
    public double HpRatio => HpPercent / 100.0;
    public string HpLabel => MaxHp > 0 ? $"VIDA  {Hp:N0} / {MaxHp:N0}" : "VIDA  —";
}
