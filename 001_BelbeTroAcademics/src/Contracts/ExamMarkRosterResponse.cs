/*
 * Immutable records for one exam's mark sheet: exam header data with maximum marks and status,
 * plus a row per student.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record ExamMarkRosterResponse(
    long ExamId,
    string ExamName,
    decimal MaxMarks,
    string Status,
    IReadOnlyCollection<ExamMarkRosterRowResponse> Students);

/// <summary>
/// Marks, grade name, roll number and remarks are all nullable, so a row can exist before any of
/// them is set.
/// </summary>
public sealed record ExamMarkRosterRowResponse(
    long StudentId,
    string StudentCode,
    string StudentName,
    string? RollNumber,
    decimal? TheoryMarks,
    decimal? PracticalMarks,
    decimal? TotalMarks,
    string? GradeName,
    string WorkflowStatus,
    string? Remarks);
