/*
 * Passes admission draft creation, draft updates, grid listing and detail lookups straight through
 * to the injected repository. Only status changes are checked here: the requested text is trimmed
 * and matched case-insensitively against a fixed list, and the list's own spelling is what reaches
 * the repository.
 */
using BelbeTro.Admissions.Contracts;

namespace BelbeTro.Admissions.Application;

public sealed class AdmissionsService : IAdmissionsService
{
    /// <summary>
    /// These are the canonical spellings stored by status updates, and no two are equal ignoring
    /// case, so at most one can match.
    /// </summary>
    private static readonly string[] AllowedStatuses = ["Draft", "Review", "Missing Docs", "Approved"];
    private readonly IAdmissionsRepository _repository;

    public AdmissionsService(IAdmissionsRepository repository)
    {
        _repository = repository;
    }

    public Task<AdmissionSummaryResponse> CreateDraftAsync(SubmitAdmissionRequest request, CancellationToken cancellationToken)
        => _repository.CreateDraftAsync(request, cancellationToken);

    public Task<AdmissionSummaryResponse?> UpdateDraftAsync(long admissionRequestId, SubmitAdmissionRequest request, CancellationToken cancellationToken)
        => _repository.UpdateDraftAsync(admissionRequestId, request, cancellationToken);

    public Task<bool> SetStatusAsync(long admissionRequestId, string status, CancellationToken cancellationToken)
    {
        // For example, " missing docs " trims to "missing docs", matches "Missing Docs", and that
        // exact entry is passed on.
        var normalized = AllowedStatuses.FirstOrDefault(candidate => candidate.Equals(status.Trim(), StringComparison.OrdinalIgnoreCase));

        if (normalized is null)
        {
            // This method is not async, so the exception reaches the caller directly instead of
            // inside a faulted task.
            throw new ArgumentException("Invalid admission status.", nameof(status));
        }

        return _repository.SetStatusAsync(admissionRequestId, normalized, cancellationToken);
    }

    /// <summary>
    /// Filtering, paging and per-user scoping all happen in the repository, and every argument is
    /// passed on unchanged.
    /// </summary>
    public Task<IReadOnlyCollection<AdmissionGridRowResponse>> GetRequestsAsync(
        long? campusId,
        string? campusName,
        string? status,
        string? search,
        int skip,
        int take,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken)
        => _repository.GetRequestsAsync(campusId, campusName, status, search, skip, take, userId, isSuperAdmin, cancellationToken);

    public Task<AdmissionDetailResponse?> GetRequestByIdAsync(long admissionRequestId, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
        => _repository.GetRequestByIdAsync(admissionRequestId, userId, isSuperAdmin, cancellationToken);
}
