/*
 * Carries the outcome of a notice fetch: either a list of notices or an error message.
 */
using System.Collections.Generic;

namespace LauncherDashboard.Models;

public sealed class NoticeFetchResult
{
    public IReadOnlyList<NoticeItem> Notices { get; init; } = [];
    public string? ErrorMessage { get; init; }
    /// <summary>
    /// A Failure built with a blank message reports HasError as false, and its Notices list stays
    /// empty.
    /// </summary>
    public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);

    public static NoticeFetchResult Success(IReadOnlyList<NoticeItem> notices)
        => new NoticeFetchResult { Notices = notices };

    public static NoticeFetchResult Failure(string errorMessage)
        => new NoticeFetchResult { ErrorMessage = errorMessage };
}
