/*
 * Immutable record pairing one answer option with correctness, order and selection statistics.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record AssessmentBankOptionInput(string ContentHtml, bool IsCorrect, int SortOrder);

/// <summary>
/// Options is stored by reference, so the caller's collection is not copied into the record.
/// </summary>
public sealed record SaveAssessmentBankQuestionRequest(
    long? BankQuestionId,
    long SubjectId,
    long? GradeLevelId,
    string StemHtml,
    string? ExplanationHtml,
    string? Topic,
    string? CurriculumOutcome,
    string Difficulty,
    string? CognitiveLevel,
    decimal Marks,
    decimal NegativeMarks,
    int TimeLimitSeconds,
    IReadOnlyCollection<AssessmentBankOptionInput> Options);
