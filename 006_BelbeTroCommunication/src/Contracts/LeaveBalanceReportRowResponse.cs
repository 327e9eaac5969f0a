/*
 * Immutable row of a leave balance report, giving one target's figures for one leave type and
 * entitlement year: day totals alongside counts of requests by outcome.
 */
namespace BelbeTro.Communication.Contracts;

/// <summary>
/// Positional sealed record, so equality compares every field, including the nullable grade,
/// section and last-leave values.
/// </summary>
public sealed record LeaveBalanceReportRowResponse(
    string Module,
    long TargetId,
    string? TargetCode,
    string TargetName,
    long? GradeLevelId,
    string? GradeName,
    long? SectionId,
    string? SectionName,
    long LeaveTypeId,
    string LeaveTypeName,
    int EntitlementYear,
    bool TracksBalance,
    decimal EntitledDays,
    decimal ApprovedDays,
    decimal PendingDays,
    decimal ReservedDays,
    decimal AvailableDays,
    int ApprovedRequests,
    int PendingRequests,
    int RejectedRequests,
    int ReturnedRequests,
    DateTime? LastLeaveDate);
