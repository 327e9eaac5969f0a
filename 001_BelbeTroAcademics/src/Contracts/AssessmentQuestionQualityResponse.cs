/*
 * Immutable statistics for one assessment question: response count, correct rate, discrimination
 * index and average time, plus a review flag, its reason and per-distractor results.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record AssessmentQuestionQualityResponse(
  long QuestionId,
  long AssessmentId,
  string AssessmentTitle,
  string SubjectName,
  string Topic,
  string CurriculumOutcome,
  string Difficulty,
  string CognitiveLevel,
  int ResponseCount,
  decimal CorrectRate,
  decimal DiscriminationIndex,
  decimal AverageSeconds,
  bool RequiresReview,
  string ReviewReason,
  IReadOnlyCollection<AssessmentDistractorQualityResponse> Distractors)
{
}
