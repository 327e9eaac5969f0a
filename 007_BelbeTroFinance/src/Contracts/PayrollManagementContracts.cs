/*
 * Immutable response records for payroll runs: a run-level summary with totals and status
 * timestamps, and per-staff results that nest their salary components.
 */
namespace BelbeTro.Finance.Contracts;

public sealed record PayrollRunSummaryResponse(
    long PayrollRunId,
    string RunNumber,
    long CampusId,
    string CampusName,
    DateOnly PayrollMonth,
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
/// One line of a staff member's pay breakdown, carried in PayrollRunStaffResponse.Components;
/// ComponentType is a plain string, not an enum.
/// </summary>
public sealed record PayrollResultComponentResponse(
    string ComponentCode,
    string ComponentName,
    string ComponentType,
    decimal Amount,
    string? SourceDescription);

/// <summary>
/// The record does not check that the staff totals agree with the Components collection.
/// </summary>
public sealed record PayrollRunStaffResponse(
    long PayrollRunStaffId,
    long StaffId,
    string StaffCode,
    string StaffName,
    string? DesignationName,
    decimal BasicSalary,
    decimal GrossAmount,
    decimal DeductionAmount,
    decimal NetAmount,
    string? ExceptionMessage,
    IReadOnlyCollection<PayrollResultComponentResponse> Components);
