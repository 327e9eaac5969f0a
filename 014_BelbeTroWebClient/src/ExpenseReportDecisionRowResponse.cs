namespace BelbeTro.Web.Client;

/// <summary>
/// Missing JSON fields bind as null or default, not as errors.
/// </summary>
public sealed record ExpenseReportDecisionRowResponse(
    long ApprovalDecisionId,
    long ApprovalRequestId,
    int SequenceNumber,
    string? StageName,
    string Decision,
    string DecidedBy,
    string? PermissionKey,
    string? Remarks,
    DateTime DecidedAt);
