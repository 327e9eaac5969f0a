/*
 * Defines immutable positional records for a trial lead's journey: a summary with counts, minutes
 * and timestamps that holds its step and work-item collections.
 */
namespace BelbeTro.Identity.Trials;

/// <summary>
/// The record only carries its values, so counts and the percentage are not checked against each
/// other.
/// </summary>
public sealed record TrialJourneyResponse(
    long LeadId,
    string SchoolName,
    string ContactName,
    string Email,
    string JourneyStatus,
    int CompletedCount,
    int RemainingCount,
    int TotalCount,
    int PercentComplete,
    int RemainingMinutes,
    int TotalMinutes,
    string? CurrentStepKey,
    DateTime? LastActivityAt,
    DateTime? ReminderSentAt,
    DateTime? CompletedAt,
    IReadOnlyCollection<TrialJourneyStepResponse> Steps,
    IReadOnlyCollection<TrialJourneyWorkItemResponse> WorkItems);

public sealed record TrialJourneyStepResponse(
    string StepKey,
    int SortOrder,
    string StageKey,
    string StageTitle,
    string Title,
    string Problem,
    string Outcome,
    string Route,
    int EstimatedMinutes,
    bool UsesExcel,
    string? ExcelHint,
    string ControlGuidance,
    string WhyItMatters,
    string Status,
    DateTime? StartedAt,
    DateTime? CompletedAt,
    DateTime? LastVisitedAt,
    string? PrerequisiteKeys = null)
{
    /// <summary>
    /// This property sits outside the positional constructor, so callers set it through an
    /// initializer or a with-expression; when they don't, it stays true.
    /// </summary>
    public bool IsUnlocked { get; init; } = true;
}
