namespace BelbeTro.Web.Client;

/// <summary>
/// Represents the request payload for responding to a leave proxy request.
/// </summary>
public sealed record RespondLeaveProxyRequest(
    bool Accept,
    string? Comments,
    byte[]? RowVersion);
