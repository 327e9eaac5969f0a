namespace BelbeTro.Web.Client;

/// <summary>
/// System.Text.Json binds JSON fields to these constructor parameters by name, so renaming a
/// parameter changes which field it reads.
/// </summary>
public sealed record ExpenseReportApprovalRowResponse(
    long ApprovalRequestId,
    long ApprovalPolicyId,
    string PolicyName,
    long CampusId,
    string CampusName,
    decimal Amount,
    string Status,
    int? CurrentSequenceNumber,
    string? CurrentStageName,
    long? EntityId,
    long? ExpenseCategoryId,
    string? CategoryName,
    string? VendorName,
    string? PaymentMode,
    string? ReferenceNumber,
    string? Description,
    string SubmittedBy,
    DateTime SubmittedAt,
    DateTime? CompletedAt,
    int StageCount,
    int CompletedStageCount);
