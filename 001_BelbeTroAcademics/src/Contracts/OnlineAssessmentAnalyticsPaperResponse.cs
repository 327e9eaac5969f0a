/*
 * Carries a read-only snapshot of one assessment, with its placement, schedule, marking settings
 * and attempt totals, and performs no calculation itself.
 */
namespace BelbeTro.Academics.Contracts;

/// <summary>
/// Being a positional record, two instances with the same field values compare equal.
/// </summary>
public sealed record OnlineAssessmentAnalyticsPaperResponse(
    long AssessmentId,
    string Title,
    string TermName,
    long CampusId,
    string CampusName,
    long GradeLevelId,
    string GradeName,
    long? SectionId,
    string SectionName,
    long SubjectId,
    string SubjectName,
    string TeacherName,
    string Status,
    DateTime? AvailableFrom,
    DateTime? AvailableUntil,
    DateTime? PublishedAt,
    decimal PassPercentage,
    int QuestionCount,
    decimal MaximumMarks,
    int AssignedStudents,
    int AttemptCount,
    int SubmittedCount,
    decimal AveragePercentage,
    int PassedCount);
