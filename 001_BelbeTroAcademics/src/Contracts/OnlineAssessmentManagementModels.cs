/*
 * Immutable record shapes for online assessments: a flat summary row with display names and
 * counts, and a detail record with identifiers, settings, assigned student ids and questions.
 */
namespace BelbeTro.Academics.Contracts;

/// <summary>
/// Carries names instead of ids; SectionName and both availability dates may be null.
/// </summary>
public sealed record OnlineAssessmentSummaryResponse(
    long AssessmentId,
    string Title,
    string TermName,
    string CampusName,
    string GradeName,
    string? SectionName,
    string SubjectName,
    string Status,
    DateTime? AvailableFrom,
    DateTime? AvailableUntil,
    int QuestionCount,
    decimal MaximumMarks,
    int AssignedStudents,
    bool CanManage);

/// <summary>
/// Holds raw ids rather than names, and its questions use the OnlineAssessmentQuestionInput type.
/// </summary>
public sealed record OnlineAssessmentDetailResponse(
    long AssessmentId,
    long ExamTermId,
    long CampusId,
    long GradeLevelId,
    long? SectionId,
    long SubjectId,
    string Title,
    string InstructionsHtml,
    DateTime? AvailableFrom,
    DateTime? AvailableUntil,
    decimal PassPercentage,
    bool ShuffleQuestions,
    bool ShuffleOptions,
    int MaxAttempts,
    string Status,
    IReadOnlyCollection<long> StudentIds,
    IReadOnlyCollection<OnlineAssessmentQuestionInput> Questions);
