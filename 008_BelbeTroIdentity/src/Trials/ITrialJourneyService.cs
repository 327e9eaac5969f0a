/*
 * Declares the asynchronous contract for a user's trial journey. It covers fetching or creating
 * the journey, moving steps and work items through start, complete and skip, and recording
 * heartbeats on a step. Each per-user call returns the whole journey response.
 */
using BelbeTro.Identity.Application;
using BelbeTro.Identity.Domain;

namespace BelbeTro.Identity.Trials;

public interface ITrialJourneyService
{
    Task<TrialJourneyResponse> GetOrCreateAsync(long userId, CancellationToken cancellationToken);

    Task<TrialJourneyResponse> StartStepAsync(long userId, string stepKey, CancellationToken cancellationToken);

    Task<TrialJourneyResponse> CompleteStepAsync(long userId, string stepKey, CancellationToken cancellationToken);

    Task<TrialJourneyResponse> SkipStepAsync(long userId, string stepKey, CancellationToken cancellationToken);

    Task<TrialJourneyResponse> HeartbeatAsync(long userId, string stepKey, CancellationToken cancellationToken);

    /// <summary>
    /// Work items are addressed by a module key plus an item key, unlike steps, which use a single
    /// key.
    /// </summary>
    Task<TrialJourneyResponse> StartWorkItemAsync(long userId, string moduleKey, string workItemKey, CancellationToken cancellationToken);

    Task<TrialJourneyResponse> CompleteWorkItemAsync(long userId, string moduleKey, string workItemKey, CancellationToken cancellationToken);

    Task<TrialJourneyResponse> SkipWorkItemAsync(long userId, string moduleKey, string workItemKey, CancellationToken cancellationToken);

    /// <summary>
    /// Acts across users rather than for one user. It takes the idle threshold as a TimeSpan and
    /// returns an int count.
    /// </summary>
    Task<int> QueueIdleRemindersAsync(TimeSpan idleAfter, CancellationToken cancellationToken);
}
