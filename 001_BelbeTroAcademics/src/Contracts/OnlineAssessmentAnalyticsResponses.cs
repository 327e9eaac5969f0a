/*
 * Declares two immutable positional records that carry online assessment analytics, one row per
 * attempt and one per question, using flat display strings instead of nested objects.
 */
namespace BelbeTro.Academics.Contracts;

/// <summary>
/// SubmittedAt, Score, Percentage and Passed are nullable, so readers must handle missing values;
/// MaximumScore never is.
/// </summary>
public sealed record OnlineAssessmentAnalyticsAttemptResponse(
    long AttemptId,
    long AssessmentId,
    string AssessmentTitle,
    long StudentId,
    string StudentCode,
    string StudentName,
    string SubjectName,
    string GradeName,
    string SectionName,
    int AttemptNumber,
    string Status,
    DateTime StartedAt,
    DateTime? SubmittedAt,
    decimal? Score,
    decimal MaximumScore,
    decimal? Percentage,
    bool? Passed,
    int AnsweredQuestions,
    int CorrectAnswers);

/// <summary>
/// Each row holds per-question counts and averages as plain values.
/// </summary>
public sealed record OnlineAssessmentAnalyticsQuestionResponse(
    long QuestionId,
    long AssessmentId,
    string AssessmentTitle,
    string SubjectName,
    int SortOrder,
    string StemHtml,
    string? Topic,
    string Difficulty,
    decimal Marks,
    int AttemptCount,
    int AnsweredCount,
    int CorrectCount,
    decimal AverageSeconds,
    decimal AverageMarks);
