/*
 * Runs NoticeService and MaintenanceService against a LoopbackServer, and checks NoticeItem's
 * schedule rules directly. The guild-mark test calls CheckAsync four times on one root. Each step
 * depends on the files and the state file that the previous step left.
 */
using LauncherDashboard.Models;
using LauncherDashboard.Services;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace LauncherTests;
public sealed class PortalServicesTests {
    [Fact]
    public async Task LoadAsyncReadsFeedAndThrowsOnErrorStatus() {
        using var server = new LoopbackServer();
        server.Routes["/api/dashboard"] = (200, """{"success":true,"news":[{"id":1,"title":"Evento","url":"https://example.com/n/1"}],"announcements":[{"id":7,"priority":9,"title":"Manutenção","message":"Hoje às 22h","revision":"b"}]}""");
        var feed = await new NoticeService(server.Url + "api/dashboard").LoadAsync(CancellationToken.None);
        Assert.True(feed.success);
        Assert.Equal("https://example.com/n/1", Assert.Single(feed.news).url);
        var alert = Assert.Single(feed.announcements);
        Assert.Equal((7, 9, "Hoje às 22h", "b"), (alert.id, alert.priority, alert.message, alert.revision));
        // The same route now answers 500, so EnsureSuccessStatusCode in LoadAsync throws.
        server.Routes["/api/dashboard"] = (500, "");
        await Assert.ThrowsAsync<HttpRequestException>(() => new NoticeService(server.Url + "api/dashboard").LoadAsync(CancellationToken.None));
    }

    [Fact]
    public async Task CheckAsyncKeepsGuildMarksInStep() {
        using var server = new LoopbackServer();
        var root = Directory.CreateTempSubdirectory().FullName;
        var marks = Path.Combine(root, "GuildMarks");
        Directory.CreateDirectory(marks);
        // The folder holds a mark that the list never names, so the first sync removes it.
        File.WriteAllText(Path.Combine(marks, "old.bmp"), "gone");
        // The bodies are 4 and 2 bytes, the same sizes the list gives. Once downloaded, they count
        // as up to date.
        server.Routes["/marks/a.bmp"] = (200, "aaaa");
        server.Routes["/marks/b.bmp"] = (200, "bb");
        void List(string version, bool success = true) => server.Routes["/api/guildmarks"] = (200,
            $$"""{"success":{{(success ? "true" : "false")}},"version":"{{version}}","base_url":"{{server.Url}}marks/","files":[{"name":"a.bmp","size":4},{"name":"b.bmp","size":2}]}""");
        var maintenance = new MaintenanceService(root, server.Url + "api/guildmarks");

        List("v1");
        // There is no state file yet, so the version counts as new. Both marks are downloaded and
        // old.bmp is removed.
        Assert.Equal("Marcas de guilda: 2 baixada(s), 1 removida(s)", await maintenance.CheckAsync(CancellationToken.None));
        Assert.Equal(["a.bmp", "b.bmp"], Array.ConvertAll(Directory.GetFiles(marks), Path.GetFileName).Order());
        Assert.Equal("aaaa", File.ReadAllText(Path.Combine(marks, "a.bmp")));
        // The same version with matching sizes means nothing is downloaded or removed.
        Assert.Equal("Marcas de guilda: 0 baixada(s), 0 removida(s)", await maintenance.CheckAsync(CancellationToken.None));
        List("v2");
        // A new version downloads every listed mark again, even though the sizes already match.
        Assert.Equal("Marcas de guilda: 2 baixada(s), 0 removida(s)", await maintenance.CheckAsync(CancellationToken.None));
        List("v2", success: false);
        // When success is false, SyncAsync returns a failure, and the footer text takes the error
        // form.
        Assert.StartsWith("Manutenção: ", await maintenance.CheckAsync(CancellationToken.None));
        Directory.Delete(root, true);
    }

    [Fact]
    public void NoticeRules() {
        var sunday = new DateTime(2026, 12, 13, 12, 0, 0, DateTimeKind.Utc);
        // Every notice lists only Monday in DaysOfWeek and uses the UTC zone. The default type is
        // daily.
        NoticeItem Notice(string type = "diario", bool active = true, TimeSpan? start = null, TimeSpan? end = null) =>
            new() { Type = type, IsActive = active, Timezone = "UTC", StartTime = start, EndTime = end, DaysOfWeek = [DayOfWeek.Monday] };
        Assert.False(Notice("semanal").IsValidAt(sunday));
        // The weekly type is expected to apply only on listed days: Sunday fails and the next day,
        // a Monday, passes.
        Assert.True(Notice("semanal").IsValidAt(sunday.AddDays(1)));
        Assert.False(Notice(active: false).IsValidAt(sunday));
        // A window from 22:00 to 02:00 crosses midnight. Sunday 23:30 and Monday 01:00 fall inside
        // it and noon does not. The Sunday case shows the daily type is expected to ignore
        // DaysOfWeek.
        var overnight = Notice(start: TimeSpan.FromHours(22), end: TimeSpan.FromHours(2));
        Assert.True(overnight.IsValidAt(sunday.AddHours(11.5)));
        Assert.True(overnight.IsValidAt(sunday.AddHours(13)));
        Assert.False(overnight.IsValidAt(sunday));
        var unknownZone = Notice(start: TimeSpan.FromHours(11), end: TimeSpan.FromHours(13));
        // An unrecognised zone is expected not to throw and still to apply the 11:00–13:00 window
        // at these two UTC times.
        unknownZone.Timezone = "Nowhere/Unknown";
        Assert.True(unknownZone.IsValidAt(sunday));
        Assert.False(unknownZone.IsValidAt(sunday.AddHours(2)));
        Assert.Equal("Semanal • 22:00 - 02:00", Notice("semanal", start: TimeSpan.FromHours(22), end: TimeSpan.FromHours(2)).ScheduleLabel);
        Assert.Equal("Diário • todo o dia", Notice().ScheduleLabel);
    }
}
