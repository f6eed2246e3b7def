using LauncherDashboard.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace LauncherDashboard.Services;
/// <summary>
/// Collects the game clients' presence reports from a named pipe scoped to one installation and
/// turns them into session slots. The listener writes from worker threads while RefreshStates reads
/// on the UI thread, so the reports are kept under a lock.
/// </summary>
public sealed class ConnectionService(string root) {
    private readonly string _pipeName = "RogueII.Dashboard.Presence." + RootKey(root);
    private readonly Dictionary<uint, (PresencePayload Payload, DateTime FirstUtc, DateTime LastUtc)> _reports = [];

    /// <summary>
    /// Hex of a hash of the normalised full path: one key for a folder however it is written, and
    /// only characters that a kernel object's or a pipe's name takes.
    /// </summary>
    public static string RootKey(string root) {
        string normalised = Path.TrimEndingDirectorySeparator(Path.GetFullPath(root)).ToUpperInvariant();
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(normalised)))[..16];
    }

    /// <summary>
    /// Serves any number of clients at once, each on its own pipe instance, until the token is
    /// cancelled; cancelling ends it without throwing.
    /// </summary>
    public async Task ListenAsync(CancellationToken token) {
        try {
            while (!token.IsCancellationRequested) {
                var pipe = new NamedPipeServerStream(_pipeName, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                try { await pipe.WaitForConnectionAsync(token); } catch { pipe.Dispose(); throw; }
                _ = ReadClientAsync(pipe, token);
            }
        } catch (OperationCanceledException) { }
    }

    /// <summary>
    /// One payload a line; a line that is not a payload is skipped and the connection goes on.
    /// </summary>
    private async Task ReadClientAsync(NamedPipeServerStream pipe, CancellationToken token) {
        using (pipe) using (var reader = new StreamReader(pipe)) {
            try {
                while (await reader.ReadLineAsync(token) is { } line) {
                    PresencePayload? payload;
                    try { payload = JsonSerializer.Deserialize<PresencePayload>(line); } catch (JsonException) { continue; }
                    if (payload is null) continue;
                    var now = DateTime.UtcNow;
                    lock (_reports) _reports[payload.pid] = (payload, _reports.TryGetValue(payload.pid, out var old) ? old.FirstUtc : now, now);
                }
            } catch (Exception ex) when (ex is OperationCanceledException or IOException) { }
        }
    }

    /// <summary>
    /// One slot per reporting pid whose process still runs, in process start order; a pid whose
    /// process has exited is forgotten.
    /// </summary>
    public IReadOnlyList<ConnectionSlot> RefreshStates() {
        List<ConnectionSlot> slots = [];
        lock (_reports) {
            foreach (var (pid, report) in _reports.ToList()) {
                DateTime started;
                try {
                    using var process = Process.GetProcessById((int)pid);
                    try { started = process.StartTime.ToUniversalTime(); } catch { started = report.FirstUtc; }
                } catch (ArgumentException) { _reports.Remove(pid); continue; }
                var p = report.Payload;
                slots.Add(new ConnectionSlot { ProcessId = pid, Nickname = p.nick, ClassName = p.profession, State = p.state, Hp = p.hp, MaxHp = p.maxHp, Level = p.level, StartedUtc = started, LastUpdateUtc = report.LastUtc, IsOnline = true });
            }
        }
        slots.Sort((a, b) => a.StartedUtc.CompareTo(b.StartedUtc));
        for (int i = 0; i < slots.Count; i++) slots[i].Index = i + 1;
        return slots;
    }
}
