/*
 * Carries only an optional note for an assessment moderation submission.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record SubmitAssessmentModerationRequest(string? SubmissionNote);
