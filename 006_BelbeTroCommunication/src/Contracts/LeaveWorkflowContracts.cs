namespace BelbeTro.Communication.Contracts;

/// <summary>
/// Parameter order follows the columns of the leave request listing, which Dapper binds by
/// position.
/// </summary>
public sealed record LeaveRequestResponse(
    long LeaveRequestId,
    long? RequestedByPersonId,
    long? StudentId,
    long? StaffId,
    string? RequesterType,
    DateTime FromDate,
    DateTime ToDate,
    string? Reason,
    string Status,
    long LeaveTypeId,
    string LeaveTypeName,
    decimal DurationDays,
    string CurrentStage,
    long? ProxyStaffId,
    string? ProxyStaffName,
    string? ProxyStatus,
    int EvidenceCount,
    DateTime CreatedAt,
    DateTime? SubmittedAt,
    string? RequesterName,
    string? StudentName,
    string? StaffName,
    byte[]? RowVersion);

/// <summary>
/// RowVersion is the request's version from the last read; a stale one is refused.
/// </summary>
public sealed record DecideLeaveRequestRequest(
    string Decision,
    string? Comments,
    byte[]? RowVersion);

public sealed record RespondLeaveProxyRequest(
    bool Accept,
    string? Comments,
    byte[]? RowVersion);

/// <summary>
/// The request's status and new row version after a review decision or a proxy answer.
/// </summary>
public sealed record LeaveDecisionResponse(
    long LeaveRequestId,
    string Status,
    DateTime ReviewedAt,
    byte[]? RowVersion);

/// <summary>
/// Day counts are decimal, so fractional days keep exact values.
/// </summary>
public sealed record LeaveBalanceResponse(
    long StaffId,
    long LeaveTypeId,
    string LeaveTypeName,
    int EntitlementYear,
    decimal EntitledDays,
    decimal ReservedDays,
    decimal ConsumedDays,
    decimal AvailableDays);

public sealed record StaffLeaveEntitlementResponse(
    long StaffId,
    string StaffCode,
    string StaffName,
    string? CampusName,
    long LeaveTypeId,
    string LeaveTypeName,
    int EntitlementYear,
    decimal EntitledDays,
    decimal ReservedDays,
    decimal ConsumedDays,
    decimal AvailableDays);

public sealed record SaveStaffLeaveEntitlementRequest(
    long StaffId,
    long LeaveTypeId,
    int EntitlementYear,
    decimal EntitledDays);

/// <summary>
/// The reviewer's rights for one leave decision, taken from the caller's claims: IsAdmin passes
/// every stage, the other flags each open one review stage.
/// </summary>
public sealed record LeaveReviewAccess(
    bool IsAdmin,
    bool CanReviewTeacher,
    bool CanReviewHod,
    bool CanReviewHr,
    bool CanReviewPrincipal);
