/*
 * Immutable record shapes for assessment assurance: a moderation decision and the revision it
 * concerns, a remediation request with a threshold and due-day count plus the remediation items it
 * describes, and a notification scheduling request.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record DecideAssessmentModerationRequest(string Decision, string? Comments);
public sealed record AssessmentModerationResponse(long RevisionId, long AssessmentId, string AssessmentTitle, int RevisionNumber, string Status, string SubmittedBy, DateTime SubmittedAt, string? ReviewerName, DateTime? DecidedAt, string? Comments);
/// <summary>
/// The records store values as given, with no range checks here on the threshold or the day count.
/// </summary>
public sealed record GenerateAssessmentRemediationRequest(decimal WeakThreshold, int DueInDays);
public sealed record AssessmentRemediationResponse(long RemediationId, long AttemptId, long StudentId, string StudentCode, string StudentName, string SubjectName, string? Topic, string? CurriculumOutcome, string Title, string Instructions, DateTime? DueAt, string Status, DateTime CreatedAt);
public sealed record ScheduleAssessmentNotificationRequest(string NotificationType, DateTime ScheduledAt);
