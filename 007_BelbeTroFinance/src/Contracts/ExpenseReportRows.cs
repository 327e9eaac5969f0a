/*
 * Records for the expense report rows: categories with their optional account, expense
 * transactions with the journal they were posted to, approval requests with their stage progress,
 * single approval decisions, journal lines, approval policies and approval audit events. The last
 * three records fix every JSON property name with JsonPropertyName, so their camelCase output does
 * not depend on the serializer's naming policy. The first four records get their names from
 * whatever policy the serializer is configured with.
 */
using System.Text.Json.Serialization;

namespace BelbeTro.Finance.Contracts;

/// <summary>
/// One expense category; the account fields are null until the category is mapped to an account.
/// </summary>
public sealed record ExpenseReportCategoryRowResponse(
    long ExpenseCategoryId,
    string CategoryName,
    long? ExpenseAccountId,
    string? AccountCode,
    string? AccountName,
    bool IsActive);

/// <summary>
/// One row of the expense report: the expense itself plus the journal entry
/// it was posted to, if any.
/// </summary>
public sealed record ExpenseReportTransactionRowResponse(
    long   ExpenseId,
    DateTime ExpenseDate,
    long   ExpenseCategoryId,
    string? CategoryName,
    long   CampusId,
    string CampusName,
    string? VendorName,
    decimal Amount,
    string? PaymentMode,
    string? ReferenceNumber,
    string? Description,
    long?  CreatedByStaffId,
    string? CreatedBy,
    long?  PostedJournalEntryId,
    string? JournalNumber,
    DateTime? PostedOn,
    string? JournalStatus,
    decimal JournalDebit,
    decimal JournalCredit);

/// <summary>
/// One approval request. CurrentSequenceNumber and CurrentStageName are nullable. StageCount and
/// CompletedStageCount give progress, for example 3 and 1 for a request that has passed its first
/// of three stages. The expense fields (EntityId, category, vendor, payment mode, reference,
/// description) are all nullable, and so is CompletedAt.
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

/// <summary>
/// ApprovalRequestId links each decision back to its request, and SequenceNumber gives the position
/// of the stage that was decided. StageName, PermissionKey and Remarks may be null.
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

/// <summary>
/// One journal line tied to an expense. ExpenseId and CampusId are nullable while CampusName is
/// not. Unlike ExpenseReportTransactionRowResponse, PostedOn is a non-nullable DateTime here.
/// </summary>
public sealed record ExpenseReportJournalRowResponse(
    [property: JsonPropertyName("journalEntryId")] long JournalEntryId,
    [property: JsonPropertyName("journalNumber")] string JournalNumber,
    [property: JsonPropertyName("journalDate")] DateTime JournalDate,
    [property: JsonPropertyName("expenseId")] long? ExpenseId,
    [property: JsonPropertyName("campusId")] long? CampusId,
    [property: JsonPropertyName("campusName")] string CampusName,
    [property: JsonPropertyName("status")] string? Status,
    [property: JsonPropertyName("postedOn")] DateTime PostedOn,
    [property: JsonPropertyName("journalLineId")] long JournalLineId,
    [property: JsonPropertyName("accountId")] long AccountId,
    [property: JsonPropertyName("accountCode")] string AccountCode,
    [property: JsonPropertyName("accountName")] string AccountName,
    [property: JsonPropertyName("accountType")] string AccountType,
    [property: JsonPropertyName("debitAmount")] decimal DebitAmount,
    [property: JsonPropertyName("creditAmount")] decimal CreditAmount,
    [property: JsonPropertyName("lineDescription")] string LineDescription);

/// <summary>
/// One approval policy with its amount band. MinAmount is always present, MaxAmount may be null,
/// and StageCount is the number of stages the policy has.
/// </summary>
public sealed record ExpenseReportPolicyRowResponse(
    [property: JsonPropertyName("approvalPolicyId")] long ApprovalPolicyId,
    [property: JsonPropertyName("policyName")] string PolicyName,
    [property: JsonPropertyName("campusId")] long? CampusId,
    [property: JsonPropertyName("campusName")] string CampusName,
    [property: JsonPropertyName("minAmount")] decimal MinAmount,
    [property: JsonPropertyName("maxAmount")] decimal? MaxAmount,
    [property: JsonPropertyName("isActive")] bool IsActive,
    [property: JsonPropertyName("stageCount")] int StageCount);

/// <summary>
/// Each audit event is tied to an approvalRequestId. PerformedBy may be null even though
/// PerformedByUserId is always set. DetailsJson is serialized as an escaped string, not as embedded
/// JSON.
/// </summary>
public sealed record ExpenseReportAuditRowResponse(
    [property: JsonPropertyName("financeAuditEventId")] long FinanceAuditEventId,
    [property: JsonPropertyName("approvalRequestId")] long ApprovalRequestId,
    [property: JsonPropertyName("actionName")] string ActionName,
    [property: JsonPropertyName("performedByUserId")] long PerformedByUserId,
    [property: JsonPropertyName("performedBy")] string? PerformedBy,
    [property: JsonPropertyName("campusId")] long? CampusId,
    [property: JsonPropertyName("campusName")] string CampusName,
    [property: JsonPropertyName("occurredAt")] DateTime OccurredAt,
    [property: JsonPropertyName("detailsJson")] string DetailsJson);
