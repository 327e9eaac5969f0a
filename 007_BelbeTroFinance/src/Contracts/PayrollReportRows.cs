/*
 * Records for the payroll report rows: runs, per-staff results, per-staff pay components, approval
 * requests and their decisions, approval policies, run audit events and the component catalog. The
 * staff and component rows repeat the run's RunNumber, CampusId and PayrollMonth, so each row
 * stands alone. The approval records match the expense ones except for which fields may be null.
 */
namespace BelbeTro.Finance.Contracts;

/// <summary>
/// One payroll run as the report reads it: the PayrollRunSummaryResponse columns, with the month as
/// the database returns it.
/// </summary>
public sealed record PayrollReportRunRowResponse(
    long PayrollRunId,
    string RunNumber,
    long CampusId,
    string CampusName,
    DateTime PayrollMonth,
    string Status,
    int EmployeeCount,
    int ExceptionCount,
    decimal GrossAmount,
    decimal DeductionAmount,
    decimal NetAmount,
    long? ApprovalRequestId,
    string CreatedBy,
    DateTime CreatedAt,
    DateTime? CalculatedAt,
    DateTime? SubmittedAt,
    DateTime? ApprovedAt,
    string? Notes);

/// <summary>
/// One staff member's result in a run. ExceptionMessage is nullable and CampusName may be null.
/// </summary>
public sealed record PayrollReportStaffRowResponse(
    long PayrollRunStaffId,
    long PayrollRunId,
    string RunNumber,
    long CampusId,
    string? CampusName,
    DateTime PayrollMonth,
    string Status,
    long StaffId,
    string StaffCode,
    string StaffName,
    string DesignationName,
    decimal BasicSalary,
    decimal GrossAmount,
    decimal DeductionAmount,
    decimal NetAmount,
    string? ExceptionMessage);

/// <summary>
/// One pay component for one staff member in a run. ComponentType is a string, and
/// SourceDescription is optional.
/// </summary>
public sealed record PayrollReportComponentRowResponse(
    long PayrollRunStaffComponentId,
    long PayrollRunId,
    string RunNumber,
    long CampusId,
    string? CampusName,
    DateTime PayrollMonth,
    long StaffId,
    string StaffName,
    string ComponentCode,
    string ComponentName,
    string ComponentType,
    decimal Amount,
    string? SourceDescription);

/// <summary>
/// The payroll fields (PayrollRunId, RunNumber, PayrollMonth, EmployeeCount) are nullable.
/// StageCount and CompletedStageCount give progress, for example 2 and 2 once every stage is done.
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
/// Unlike ExpenseReportDecisionRowResponse, StageName and PermissionKey are non-nullable here. Only
/// Remarks may be null.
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

/// <summary>
/// Both CampusId and CampusName are nullable here, while the expense policy row keeps CampusName
/// non-null.
/// </summary>
public sealed record PayrollReportPolicyRowResponse(
    long ApprovalPolicyId,
    string PolicyName,
    long? CampusId,
    string? CampusName,
    decimal MinAmount,
    decimal? MaxAmount,
    bool IsActive,
    int StageCount);

/// <summary>
/// Each event is tied to a PayrollRunId. PerformedBy is a name string, with no user id column.
/// DetailsJson is kept as raw text.
/// </summary>
public sealed record PayrollReportAuditRowResponse(
    long PayrollAuditEventId,
    long PayrollRunId,
    string RunNumber,
    long? CampusId,
    string? CampusName,
    string ActionName,
    string PerformedBy,
    DateTime PerformedAt,
    string DetailsJson);

/// <summary>
/// One catalog component. CalculationType is read together with DefaultValue. ApplyByDefault,
/// IsTaxable and IsActive are independent flags.
/// </summary>
public sealed record PayrollReportComponentCatalogRowResponse(
    long PayrollComponentId,
    string ComponentCode,
    string ComponentName,
    string ComponentType,
    string CalculationType,
    decimal DefaultValue,
    bool ApplyByDefault,
    bool IsTaxable,
    bool IsActive);
