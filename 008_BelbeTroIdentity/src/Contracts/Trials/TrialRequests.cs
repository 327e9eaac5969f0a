/*
 * Immutable records that carry a trial lead's contact details, trial window and onboarding journey
 * progress outward, plus a request to extend a trial by a number of days.
 */
namespace BelbeTro.Identity.Trials;

public sealed record TrialLeadResponse(
    long LeadId,
    string SchoolName,
    string ShortSchoolName,
    string ContactName,
    string Email,
    string? Phone,
    string Status,
    string Username,
    DateTime TrialStartsAt,
    DateTime TrialExpiresAt,
    int ExtensionCount,
    DateTime CreatedAt,
    string JourneyStatus,
    int JourneyPercentComplete,
    string? CurrentStepTitle,
    int RemainingMinutes,
    DateTime? LastJourneyActivityAt,
    DateTime? JourneyReminderSentAt);

/// <summary>
/// Reason may be null, and the record does not check that ExtensionDays is positive.
/// </summary>
public sealed record ExtendTrialRequest(int ExtensionDays, string? Reason);
