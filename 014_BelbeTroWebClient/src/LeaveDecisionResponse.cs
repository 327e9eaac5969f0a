namespace BelbeTro.Web.Client;

/// <summary>
/// Represents the response returned by the backend after making a decision on a leave request.
/// </summary>
public sealed record LeaveDecisionResponse(
    long LeaveRequestId,
    string Status,
    DateTime ReviewedAt,
    byte[]? RowVersion);
