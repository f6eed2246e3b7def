using LauncherDashboard.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace LauncherDashboard.Services;
/// <summary>
/// Keeps the client's guild marks in step with the portal. The marks live in root/GuildMarks; the
/// version last synced is kept beside that folder, in root/guildmarks-state.json.
/// </summary>
public sealed class MaintenanceService(string root, string url = NoticeService.Site + "api/guildmarks") {
    private readonly string _folder = Path.Combine(root, "GuildMarks");
    private readonly string _statePath = Path.Combine(root, "guildmarks-state.json");

    /// <summary>
    /// The folder that holds the game executable, looked for from the program's own folder
    /// upwards; where none holds it, the program's own folder.
    /// </summary>
    public static string FindClientRoot() {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir is not null; dir = dir.Parent)
            if (File.Exists(Path.Combine(dir.FullName, "WYDRogue.exe"))) return dir.FullName;
        return AppContext.BaseDirectory;
    }

    /// <summary>
    /// The footer's text for one sync: its error, or how many marks were downloaded and removed.
    /// </summary>
    public async Task<string> CheckAsync(CancellationToken token) {
        var result = await SyncAsync(token);
        return result.HasError ? "Manutenção: " + result.ErrorMessage : $"Marcas de guilda: {result.DownloadedFiles} baixada(s), {result.RemovedFiles} removida(s)";
    }

    /// <summary>
    /// Downloads each listed mark that is missing, has another size or belongs to another version
    /// than the one last synced, and deletes each mark that the list no longer names.
    /// </summary>
    private async Task<GuildMarkSyncResult> SyncAsync(CancellationToken token) {
        var list = await NoticeService.Http.GetFromJsonAsync<GuildMarkApiResponse>(url, token);
        if (list is not { Success: true }) return GuildMarkSyncResult.Failure("o site não liberou as marcas de guilda.");
        var state = File.Exists(_statePath) ? JsonSerializer.Deserialize<GuildMarkSyncState>(File.ReadAllText(_statePath)) : null;
        bool newVersion = state?.Version != list.Version;
        Directory.CreateDirectory(_folder);
        HashSet<string> listed = new(StringComparer.OrdinalIgnoreCase);
        int downloaded = 0, removed = 0;
        foreach (var file in list.Files) {
            listed.Add(file.Name);
            var path = Path.Combine(_folder, file.Name);
            if (!newVersion && File.Exists(path) && new FileInfo(path).Length == file.Size) continue;
            await File.WriteAllBytesAsync(path, await NoticeService.Http.GetByteArrayAsync(list.base_url + file.Name, token), token);
            downloaded++;
        }
        foreach (var path in Directory.GetFiles(_folder))
            if (!listed.Contains(Path.GetFileName(path))) { File.Delete(path); removed++; }
        File.WriteAllText(_statePath, JsonSerializer.Serialize(new GuildMarkSyncState { Version = list.Version, last_sync = DateTime.UtcNow.ToString("o") }));
        return GuildMarkSyncResult.Success(downloaded, removed);
    }
}
