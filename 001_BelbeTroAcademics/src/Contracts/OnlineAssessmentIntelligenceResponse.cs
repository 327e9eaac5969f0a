/*
 * Bundles an assessment report into seven read-only collections, from bank questions and
 * blueprints through completion and question quality.
 */
namespace BelbeTro.Academics.Contracts;

/// <summary>
/// Record equality compares these collections by reference, not by their contents.
/// </summary>
public sealed record OnlineAssessmentIntelligenceResponse(
  IReadOnlyCollection<AssessmentBankQuestionResponse> BankQuestions,
  IReadOnlyCollection<AssessmentBlueprintResponse> Blueprints,
  IReadOnlyCollection<AssessmentModerationResponse> Moderation,
  IReadOnlyCollection<AssessmentRemediationResponse> Remediation,
  IReadOnlyCollection<AssessmentNotificationResponse> Notifications,
  IReadOnlyCollection<AssessmentCompletionResponse> Completion,
  IReadOnlyCollection<AssessmentQuestionQualityResponse> Quality)
{
}
