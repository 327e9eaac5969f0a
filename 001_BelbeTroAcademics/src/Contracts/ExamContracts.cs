/*
 * Declares positional request records for creating exam terms, exams, grade schemes and grade
 * scales, a response record that pairs a new id with an entity name, and an exception that carries
 * only a message.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record AcademicEntityCreatedResponse(long Id, string EntityName);

/// <summary>
/// Adds nothing beyond the message constructor, so handlers can tell it apart only by its type and
/// message text.
/// </summary>
public sealed class TimetableConflictException : Exception
{
    public TimetableConflictException(string message) : base(message)
    {
    }
}

public sealed record CreateExamTermRequest(
    long AcademicYearId,
    long? CampusId,
    long? GradeSchemeId,
    string TermName,
    DateOnly? StartDate,
    DateOnly? EndDate,
    bool IsFinalTerm);

public sealed record CreateExamRequest(
    long ExamTermId,
    long GradeLevelId,
    long CampusId,
    string ExamName,
    DateOnly? ExamDate,
    TimeOnly? StartTime,
    TimeOnly? EndTime,
    decimal MaxMarks,
    decimal WeightagePercent,
    bool IsPublished);

public sealed record CreateExamGradeSchemeRequest(long AcademicYearId, long? CampusId, string SchemeName);

public sealed record CreateExamGradeScaleRequest(
    long GradeSchemeId,
    string GradeName,
    decimal MinPercent,
    decimal MaxPercent,
    decimal GradePoint,
    string? Remarks);
