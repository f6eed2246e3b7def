/*
 * Carries one client's presence report: process id, character name, profession, state, level and
 * hit points. The state defaults to "login".
 */
namespace LauncherDashboard.Models;
public sealed class PresencePayload {
    public uint pid { get; set; }
    public string nick { get; set; } = "";
    public string profession { get; set; } = "";
    public string state { get; set; } = "login";
    public long hp { get; set; }
    public long maxHp { get; set; }
    public int level { get; set; }
}
