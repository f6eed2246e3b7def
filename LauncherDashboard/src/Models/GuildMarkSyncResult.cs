/*
 * Holds the outcome of a guild mark sync, either an error message or counts of downloaded and
 * removed files, created through two factory methods.
 */
namespace LauncherDashboard.Models;

/// <summary>
/// A blank ErrorMessage means success; the counts are meaningful only then.
/// </summary>
public sealed class GuildMarkSyncResult
{
    public string? ErrorMessage { get; init; }
    public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);
    public int DownloadedFiles { get; init; }
    public int RemovedFiles { get; init; }

    public static GuildMarkSyncResult Success(int downloadedFiles, int removedFiles)
        => new GuildMarkSyncResult
        {
            DownloadedFiles = downloadedFiles,
            RemovedFiles = removedFiles
        };

    /// <summary>
    /// Passing an empty or whitespace message leaves HasError false, with both counts zero.
    /// </summary>
    public static GuildMarkSyncResult Failure(string message)
        => new GuildMarkSyncResult
        {
            ErrorMessage = message
        };
}
