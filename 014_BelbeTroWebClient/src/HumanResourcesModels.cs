namespace BelbeTro.Web.Client;

/// <summary>
/// Day counts use decimal, so fractional days keep exact values.
/// </summary>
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
/// The record itself enforces no pairing between DocumentType, StudentId, StaffId and the optional
/// dates.
/// </summary>
public sealed record IssueSchoolDocumentRequest(
    string DocumentType,
    long? StudentId,
    long? StaffId,
    DateOnly IssueDate,
    DateOnly? LeavingDate,
    DateOnly? ExperienceEndDate,
    string? Purpose,
    string? LeavingReason,
    string? Conduct,
    string? SignatoryName,
    string? SignatoryTitle);
