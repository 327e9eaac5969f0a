/*
 * Immutable records that carry leave-type settings into and out of the leave application service,
 * plus the raw file data for leave evidence uploads.
 */
namespace BelbeTro.Communication.Contracts;

public sealed record SaveLeaveTypeRequest(
    string LeaveTypeCode,
    string LeaveTypeName,
    bool AppliesToStudent,
    bool AppliesToStaff,
    bool RequiresEvidence,
    decimal? EvidenceRequiredAfterDays,
    bool IsPaid,
    bool TracksBalance,
    decimal? AnnualEntitlementDays,
    decimal? HodReviewAfterDays,
    bool RequiresHrReview,
    bool RequiresPrincipalReview,
    bool IsActive);

/// <summary>
/// Holds the same fields as the save request, plus the LeaveTypeId that identifies a stored leave
/// type.
/// </summary>
public sealed record LeaveTypeResponse(
    long LeaveTypeId,
    string LeaveTypeCode,
    string LeaveTypeName,
    bool AppliesToStudent,
    bool AppliesToStaff,
    bool RequiresEvidence,
    decimal? EvidenceRequiredAfterDays,
    bool IsPaid,
    bool TracksBalance,
    decimal? AnnualEntitlementDays,
    decimal? HodReviewAfterDays,
    bool RequiresHrReview,
    bool RequiresPrincipalReview,
    bool IsActive);

/// <summary>
/// Record equality compares Content by array reference, not by its bytes.
/// </summary>
public sealed record LeaveEvidenceUploadRequest(
    string FileName,
    string ContentType,
    byte[] Content);
