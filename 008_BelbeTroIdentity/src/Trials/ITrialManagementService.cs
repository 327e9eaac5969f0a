/*
 * Declares the asynchronous contract for creating trials, listing and extending leads, and reading
 * or resuming a trial workspace.
 */
using BelbeTro.Identity.Application;

namespace BelbeTro.Identity.Trials;

public interface ITrialManagementService
{
    Task<CreateTrialResponse> CreateTrialAsync(CreateTrialRequest request, CancellationToken cancellationToken);

    Task<IReadOnlyCollection<TrialLeadResponse>> GetLeadsAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Takes the acting user's id separately from the request and returns a single lead response.
    /// </summary>
    Task<TrialLeadResponse> ExtendTrialAsync(
        long leadId,
        ExtendTrialRequest request,
        long extendedByUserId,
        CancellationToken cancellationToken);

    Task<TrialWorkspaceResponse> GetWorkspaceForUserAsync(long userId, CancellationToken cancellationToken);

    Task<TrialWorkspaceResponse> ResumeTrialAsync(ResumeTrialRequest request, CancellationToken cancellationToken);
}
