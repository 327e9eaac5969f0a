/*
 * An immutable positional record that flattens one student's marks for one exam into a single row,
 * with exam, term, campus, grade, section and subject context, marks, grade and workflow fields.
 */
namespace BelbeTro.Academics.Contracts;

/// <summary>
/// As a record it compares by value across all thirty components; section and subject ids, marks,
/// grade and approval fields are nullable, while their name strings are not.
/// </summary>
public sealed record ExamReportMarkRowResponse(
    long ExamId,
    long ExamTermId,
    string TermName,
    long CampusId,
    string CampusName,
    long GradeLevelId,
    string GradeName,
    long? SectionId,
    string SectionName,
    long? SubjectId,
    string SubjectName,
    string ExamName,
    DateTime? ExamDate,
    decimal MaxMarks,
    long StudentId,
    string StudentCode,
    string StudentName,
    string? RollNumber,
    decimal? TheoryMarks,
    decimal? PracticalMarks,
    decimal? TotalMarks,
    string? ResultGrade,
    decimal? GradePoint,
    string WorkflowStatus,
    DateTime EnteredAt,
    DateTime? LockedAt,
    DateTime? ApprovedAt,
    string? EnteredBy,
    string? ApprovedBy,
    bool IsPublished);
