/*
 * Immutable records for implementer progress: step responses nest in track responses, tracks nest
 * in the hub response, and an action request names one step by its keys.
 */
namespace BelbeTro.Identity.Implementer;

public sealed record ImplementerStepProgressResponse(
    string TrackKey,
    string StepKey,
    string Status,
    DateTime? StartedAt,
    DateTime? CompletedAt,
    DateTime? LastVisitedAt);

/// <summary>
/// PercentComplete is stored beside CompletedCount and TotalCount rather than derived from them, so
/// whoever builds this record must keep the three consistent.
/// </summary>
public sealed record ImplementerTrackProgressResponse(
    string TrackKey,
    int CompletedCount,
    int TotalCount,
    int PercentComplete,
    string? CurrentStepKey,
    IReadOnlyCollection<ImplementerStepProgressResponse> Steps);

public sealed record ImplementerHubResponse(
    IReadOnlyCollection<ImplementerTrackProgressResponse> Tracks,
    string SuggestedTrackKey);

public sealed record ImplementerStepActionRequest(
    string TrackKey,
    string StepKey);
