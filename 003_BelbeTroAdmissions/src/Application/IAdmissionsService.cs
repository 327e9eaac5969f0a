/*
 * Mirrors the repository contract method for method, with the same parameters and result types.
 * Callers get one application-level entry point for admission drafts, status changes and queries.
 */
using BelbeTro.Admissions.Contracts;

namespace BelbeTro.Admissions.Application;

public interface IAdmissionsService
{
    Task<AdmissionSummaryResponse> CreateDraftAsync(SubmitAdmissionRequest request, CancellationToken cancellationToken);
    Task<AdmissionSummaryResponse?> UpdateDraftAsync(long admissionRequestId, SubmitAdmissionRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// Status is a free-form string. The bool result reports the outcome without any further
    /// detail.
    /// </summary>
    Task<bool> SetStatusAsync(long admissionRequestId, string status, CancellationToken cancellationToken);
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
    Task<AdmissionDetailResponse?> GetRequestByIdAsync(long admissionRequestId, long userId, bool isSuperAdmin, CancellationToken cancellationToken);
}
