namespace BelbeTro.Web.Client;

/// <summary>
/// Parameter names are the serialized property names, so renaming one breaks JSON binding and CSV
/// headers; run fields are nullable when no run is linked.
/// </summary>
public sealed record PayrollReportApprovalRowResponse(
    long ApprovalRequestId,
    long ApprovalPolicyId,
    string PolicyName,
    long CampusId,
    string CampusName,
    decimal Amount,
    string Status,
    int? CurrentSequenceNumber,
    string? CurrentStageName,
    long? PayrollRunId,
    string? RunNumber,
    DateTime? PayrollMonth,
    int? EmployeeCount,
    string SubmittedBy,
    DateTime SubmittedAt,
    DateTime? CompletedAt,
    int StageCount,
    int CompletedStageCount
);

/// <summary>
/// One row per stage decision, joined to its request by ApprovalRequestId.
/// </summary>
public sealed record PayrollReportDecisionRowResponse(
    long ApprovalDecisionId,
    long ApprovalRequestId,
    int SequenceNumber,
    string StageName,
    string Decision,
    string DecidedBy,
    string PermissionKey,
    string? Remarks,
    DateTime DecidedAt
);
