/*
 * Carries the data for creating a leave request. Leave type, proxy staff and evidence are optional
 * and default to null.
 */
namespace BelbeTro.Communication.Contracts;

public sealed record CreateLeaveRequestRequest(
    long? RequestedByPersonId,
    long? StudentId,
    long? StaffId,
    string RequesterType,
    DateOnly FromDate,
    DateOnly ToDate,
    string Reason,
    string Status,
    long? LeaveTypeId = null,
    long? ProxyStaffId = null,
    LeaveEvidenceUploadRequest? Evidence = null);
