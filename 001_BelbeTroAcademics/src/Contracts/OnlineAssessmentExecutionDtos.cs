/*
 * Immutable records that carry an online assessment attempt's data: a presented question with its
 * options and time window, the chosen option, whether the answer was accepted or timed out, and
 * the scored result.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record OnlineAssessmentQuestionResponse(
    long AttemptId,
    long AttemptQuestionId,
    int DisplayOrder,
    int QuestionCount,
    string StemHtml,
    int TimeLimitSeconds,
    DateTime PresentedAt,
    DateTime ExpiresAt,
    IReadOnlyCollection<OnlineAssessmentOptionResponse> Options);

public sealed record SubmitOnlineAssessmentAnswerRequest(long OptionId);

/// <summary>
/// NextDisplayOrder is nullable, so an answer response can carry no next question position.
/// </summary>
public sealed record OnlineAssessmentAnswerResponse(bool Accepted, bool TimedOut, int? NextDisplayOrder);

public sealed record OnlineAssessmentResultResponse(
    long AttemptId,
    long AssessmentId,
    string Title,
    decimal Score,
    decimal MaximumScore,
    decimal Percentage,
    bool Passed,
    DateTime SubmittedAt,
    int CorrectAnswers,
    int QuestionCount);
