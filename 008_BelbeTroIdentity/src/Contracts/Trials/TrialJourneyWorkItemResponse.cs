/*
 * Record reporting a work item's status string, with three nullable timestamps.
 */
namespace BelbeTro.Identity.Trials;

public sealed record TrialJourneyWorkItemResponse(
    string ModuleKey,
    string WorkItemKey,
    string Status,
    DateTime? StartedAt,
    DateTime? CompletedAt,
    DateTime? LastVisitedAt);
