/*
 * Immutable records carry one online assessment as a tree: the request holds its student ids and
 * questions, and each question holds its answer options.
 */
namespace BelbeTro.Academics.Contracts;

/// <summary>
/// Record equality compares the StudentIds and Questions collections by reference, not by contents.
/// </summary>
public sealed record SaveOnlineAssessmentRequest(
    long? AssessmentId,
    long ExamTermId,
    long CampusId,
    long GradeLevelId,
    long? SectionId,
    long SubjectId,
    string Title,
    string? InstructionsHtml,
    DateTime? AvailableFrom,
    DateTime? AvailableUntil,
    decimal PassPercentage,
    bool ShuffleQuestions,
    bool ShuffleOptions,
    int MaxAttempts,
    IReadOnlyCollection<long> StudentIds,
    IReadOnlyCollection<OnlineAssessmentQuestionInput> Questions);

public sealed record OnlineAssessmentQuestionInput(
    long? QuestionId,
    string StemHtml,
    string? ExplanationHtml,
    string? Topic,
    string? Difficulty,
    decimal Marks,
    decimal NegativeMarks,
    int TimeLimitSeconds,
    int SortOrder,
    IReadOnlyCollection<OnlineAssessmentOptionInput> Options);

/// <summary>
/// IsCorrect sits on each option, so this type allows any number of correct options per question.
/// </summary>
public sealed record OnlineAssessmentOptionInput(
    long? OptionId,
    string ContentHtml,
    bool IsCorrect,
    int SortOrder);
