/*
 * Immutable positional record holding an attempt's and assessment's identifiers, title, HTML
 * instructions, question count, maximum score and attempt number.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record OnlineAssessmentAttemptResponse(
    long AttemptId,
    long AssessmentId,
    string Title,
    string InstructionsHtml,
    int QuestionCount,
    decimal MaximumScore,
    int AttemptNumber);
