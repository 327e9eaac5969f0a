/*
 * Immutable records that carry assessment analytics, an uploaded document's raw bytes, and
 * imported questions with their options, counts and warnings.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record OnlineAssessmentAnalyticsResponse(
    IReadOnlyCollection<OnlineAssessmentAnalyticsPaperResponse> Papers,
    IReadOnlyCollection<OnlineAssessmentAnalyticsAttemptResponse> Attempts,
    IReadOnlyCollection<OnlineAssessmentAnalyticsQuestionResponse> Questions);

/// <summary>
/// Content holds the whole file as bytes, and record equality compares that array by reference, not
/// by its contents.
/// </summary>
public sealed record OnlineAssessmentDocumentRequest(
    string FileName,
    string ContentType,
    byte[] Content);

public sealed record ImportedOnlineAssessmentOption(
    string Content,
    bool IsCorrect,
    int SortOrder);

public sealed record ImportedOnlineAssessmentQuestion(
    int SourceNumber,
    string Content,
    IReadOnlyCollection<ImportedOnlineAssessmentOption> Options,
    string Answer,
    int SortOrder);

/// <summary>
/// The counts are stored apart from Questions, and nothing here keeps them consistent with it.
/// </summary>
public sealed record OnlineAssessmentDocumentImportResponse(
    string FileName,
    int QuestionCount,
    int MissingAnswerCount,
    IReadOnlyCollection<string> Warnings,
    IReadOnlyCollection<ImportedOnlineAssessmentQuestion> Questions);
