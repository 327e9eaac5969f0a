/*
 * Declares the data-access contract for admission requests: creating or updating a draft from a
 * SubmitAdmissionRequest, setting its status, and reading a grid page or a single detail. Only the
 * two reads take the caller's user id and super-admin flag.
 */
using BelbeTro.Admissions.Contracts;

namespace BelbeTro.Admissions.Application;

public interface IAdmissionsRepository
{
    Task<AdmissionSummaryResponse> CreateDraftAsync(
        SubmitAdmissionRequest request,
        CancellationToken cancellationToken);

    Task<AdmissionSummaryResponse?> UpdateDraftAsync(
        long admissionRequestId,
        SubmitAdmissionRequest request,
        CancellationToken cancellationToken);

    Task<bool> SetStatusAsync(
        long admissionRequestId,
        string status,
        CancellationToken cancellationToken);

    /// <summary>
    /// Every filter is optional. Campus may be given by id, by name or both, and skip and take page
    /// the rows.
    /// </summary>
    Task<IReadOnlyCollection<AdmissionGridRowResponse>> GetRequestsAsync(
        long? campusId,
        string? campusName,
        string? status,
        string? search,
        int skip,
        int take,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken);

    Task<AdmissionDetailResponse?> GetRequestByIdAsync(
        long admissionRequestId,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken);
}
