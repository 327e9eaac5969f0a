/*
 * Declares the asynchronous contract for a per-user implementer hub, in which steps within tracks
 * are started, completed or skipped. Every call takes the user's role names and returns the full
 * hub response.
 */
using BelbeTro.Identity.Application;
using BelbeTro.Identity.Contracts;

namespace BelbeTro.Identity.Implementer;

public interface IImplementerGuideService
{
    Task<ImplementerHubResponse> GetHubAsync(long userId, IReadOnlyCollection<string> roles, CancellationToken cancellationToken);

    /// <summary>
    /// Steps are addressed by a track key and a step key together, so a step key alone does not
    /// identify a step.
    /// </summary>
    Task<ImplementerHubResponse> StartStepAsync(
        long userId,
        string trackKey,
        string stepKey,
        IReadOnlyCollection<string> roles,
        CancellationToken cancellationToken);

    Task<ImplementerHubResponse> CompleteStepAsync(
        long userId,
        string trackKey,
        string stepKey,
        IReadOnlyCollection<string> roles,
        CancellationToken cancellationToken);

    Task<ImplementerHubResponse> SkipStepAsync(
        long userId,
        string trackKey,
        string stepKey,
        IReadOnlyCollection<string> roles,
        CancellationToken cancellationToken);
}
