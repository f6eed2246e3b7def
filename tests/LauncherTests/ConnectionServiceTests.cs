/*
 * Runs ConnectionService end to end over its real named pipe. A fresh temporary root per call
 * gives each test its own pipe name, a client writes payload lines, and RefreshStates is polled
 * until the expected level shows. The tests check that the newest payload per pid wins, that a pid
 * whose process has exited is dropped, that a bad line is skipped, that RootKey ignores how a
 * folder is written, and which values ConnectionSlot derives.
 */
using LauncherDashboard.Models;
using LauncherDashboard.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace LauncherTests;
public sealed class ConnectionServiceTests {
    /// <summary>
    /// The test process itself is a pid that is certain to be running, so RefreshStates keeps its
    /// slot.
    /// </summary>
    private static readonly uint OwnPid = (uint)Environment.ProcessId;

    /// <summary>
    /// Writes the lines as one game client would, then polls RefreshStates until a slot shows the
    /// given level, and stops the listener, which must end without throwing.
    /// </summary>
    private static async Task<IReadOnlyList<ConnectionSlot>> ReportAsync(int level, params string[] lines) {
        // The folder is never created: only its hashed path is used. The Guid keeps tests that run
        // in parallel from sharing a pipe and reading each other's reports.
        var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        var service = new ConnectionService(root);
        using var cancel = new CancellationTokenSource();
        var listening = Task.Run(() => service.ListenAsync(cancel.Token));
        // Built the same way as the service's pipe name, so this prefix must match the one in
        // ConnectionService.
        using (var client = new NamedPipeClientStream(".", "RogueII.Dashboard.Presence." + ConnectionService.RootKey(root), PipeDirection.Out)) {
            await client.ConnectAsync(10000);
            using var writer = new StreamWriter(client) { AutoFlush = true };
            foreach (var line in lines) await writer.WriteLineAsync(line);
            IReadOnlyList<ConnectionSlot> slots = [];
            // Polling is needed because the reports are stored on the listener's worker tasks. One
            // connection is read line by line in order, so seeing the last line's level means
            // every earlier line has been handled. After 10 s the last result is returned, and the
            // assertion fails instead of hanging.
            for (var waited = Stopwatch.StartNew(); waited.Elapsed < TimeSpan.FromSeconds(10) && !slots.Any(s => s.Level == level); await Task.Delay(20)) slots = service.RefreshStates();
            cancel.Cancel();
            // If the listener does not stop within 10 s, this throws TimeoutException. If it ended
            // with an exception, that exception is rethrown here.
            await listening.WaitAsync(TimeSpan.FromSeconds(10));
            return slots;
        }
    }

    /// <summary>
    /// With $$, single braces are literal JSON and {{pid}} and {{level}} are interpolated.
    /// </summary>
    private static string Payload(uint pid, int level) =>
        $$"""{"pid":{{pid}},"nick":"Aria","profession":"Huntress","state":"in_game","hp":750,"maxHp":1000,"level":{{level}}}""";

    [Fact]
    public async Task KeepsNewestPayloadOfRunningProcessesOnly() {
        // The pid belongs to a short-lived process that has already exited, so GetProcessById
        // throws for it and RefreshStates forgets its report.
        using var exited = Process.Start(new ProcessStartInfo("dotnet", "--version") { RedirectStandardOutput = true })!;
        exited.WaitForExit();
        // Reports come as own pid level 1, exited pid level 5, then own pid level 2. The second
        // own report replaces the first and the exited pid is dropped, which leaves one slot at
        // level 2.
        var slot = Assert.Single(await ReportAsync(2, Payload(OwnPid, 1), Payload((uint)exited.Id, 5), Payload(OwnPid, 2)));
        Assert.Equal((1, OwnPid, "Aria", "Huntress", "in_game", 750L, 1000L, 2, true),
            (slot.Index, slot.ProcessId, slot.Nickname, slot.ClassName, slot.State, slot.Hp, slot.MaxHp, slot.Level, slot.IsOnline));
        // StartedUtc comes from the process's start time, not from when the first report arrived.
        Assert.True((slot.StartedUtc - Process.GetCurrentProcess().StartTime.ToUniversalTime()).Duration() < TimeSpan.FromSeconds(1));
    }

    [Fact]
    public async Task SkipsLineThatIsNotPayload() {
        // The bad line sits between two payloads on one connection, so reaching level 2 shows that
        // reading went on past it.
        var slots = await ReportAsync(2, Payload(OwnPid, 1), "not json {", Payload(OwnPid, 2));
        Assert.Equal(2, Assert.Single(slots).Level);
    }

    [Fact]
    public void RootKeyIgnoresHowFolderIsWritten() {
        var folder = Path.Combine(Path.GetTempPath(), "Client");
        var key = ConnectionService.RootKey(folder);
        // A lower-cased path with a trailing separator gets the same key because RootKey
        // upper-cases the full path and trims the final separator.
        Assert.Equal(key, ConnectionService.RootKey(folder.ToLowerInvariant() + Path.DirectorySeparatorChar));
        // A relative path is resolved against the current directory by GetFullPath, so it gives
        // the same key.
        Assert.Equal(key, ConnectionService.RootKey(Path.GetRelativePath(Environment.CurrentDirectory, folder)));
        Assert.NotEqual(key, ConnectionService.RootKey(Path.Combine(Path.GetTempPath(), "Other")));
    }

    [Fact]
    public void SlotRules() {
        // The test expects Elapsed to count hours past 24 rather than wrapping into days.
        Assert.Equal("25:03:00", new ConnectionSlot { StartedUtc = DateTime.UtcNow - new TimeSpan(25, 3, 0) }.Elapsed);
        // It also expects HpPercent to stay within 0 to 100 and to be 0 when MaxHp is 0.
        Assert.Equal(100, new ConnectionSlot { Hp = 1500, MaxHp = 1000 }.HpPercent);
        Assert.Equal(0, new ConnectionSlot { Hp = -5, MaxHp = 1000 }.HpPercent);
        Assert.Equal(0, new ConnectionSlot { Hp = 5, MaxHp = 0 }.HpPercent);
        Assert.Equal(("Huntress · Nível 7", "NO REINO"), Labels("in_game"));
        Assert.Equal(("Seleção de personagem", "CONECTADO"), Labels("character_selection"));
        Assert.Equal(("Tela de acesso", "ACESSANDO"), Labels("login"));
        static (string, string) Labels(string state) {
            var slot = new ConnectionSlot { State = state, ClassName = "Huntress", Level = 7 };
            return (slot.Description, slot.StatusLabel);
        }
    }
}
