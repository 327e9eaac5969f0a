namespace BelbeTro.Web.Client;

/// <summary>
/// Represents the response returned by the backend when retrieving leave requests.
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
