using LauncherDashboard.Models;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

namespace LauncherDashboard.Services;
/// <summary>
/// Reads the portal's news and announcements feed. The address defaults to the site that the SITE
/// button opens.
/// </summary>
public sealed class NoticeService(string url = NoticeService.Site + "api/dashboard") {
    internal const string Site = "https://solvotor.com.br/";
    internal static readonly HttpClient Http = new();

    /// <summary>
    /// An error status or a body that is not the feed's JSON throws; cancelling throws
    /// OperationCanceledException.
    /// </summary>
    public async Task<DashboardResponse> LoadAsync(CancellationToken token) {
        using var response = await Http.GetAsync(url, token);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<DashboardResponse>(token) ?? throw new InvalidDataException("Resposta vazia do site.");
    }
}
