namespace BelbeTro.Web.Client;

/// <summary>
/// Represents the request payload for making a decision on a leave request.
/// </summary>
public sealed record DecideLeaveRequestRequest(
    string Decision,
    string? Comments,
    byte[]? RowVersion);
