/*
 * Immutable records that carry a datesheet request's term, campus, grade, section and calendar
 * limits in, and scheduled exam items or section subjects lacking a teacher out.
 */
namespace BelbeTro.Academics.Contracts;

/// <summary>
/// GradeLevelIds is the only optional member and defaults to null, so callers may pass just
/// GradeLevelId.
/// </summary>
public sealed record IntelligentDatesheetRequest(
    long ExamTermId,
    long CampusId,
    long GradeLevelId,
    IReadOnlyCollection<long> SectionIds,
    DateOnly StartDate,
    DateOnly EndDate,
    TimeOnly StartTime,
    TimeOnly EndTime,
    int FreeDaysBetweenPapers,
    IReadOnlyCollection<int> WorkingDays,
    IReadOnlyCollection<DateOnly> Holidays,
    IReadOnlyCollection<long>? GradeLevelIds = null);

public sealed record DatesheetScopeRequest(
    long ExamTermId,
    long CampusId,
    IReadOnlyCollection<long> GradeLevelIds);

public sealed record IntelligentDatesheetItemResponse(
    long SectionId,
    string SectionName,
    long SubjectId,
    string SubjectName,
    long TeacherStaffId,
    string TeacherName,
    string ExamName,
    DateOnly ExamDate,
    TimeOnly StartTime,
    TimeOnly EndTime,
    decimal MaxMarks,
    decimal WeightagePercent);

/// <summary>
/// Holds only section and subject identity, with no teacher or date fields.
/// </summary>
public sealed record MissingTeacherAssignmentResponse(
    long SectionId,
    string SectionName,
    long SubjectId,
    string SubjectName);
