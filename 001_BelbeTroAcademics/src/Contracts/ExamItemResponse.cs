/*
 * Immutable record describing one exam's term, grade level, campus, optional date and times,
 * marks, weightage and publication state.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record ExamItemResponse(
    long ExamId,
    long ExamTermId,
    long GradeLevelId,
    long CampusId,
    string ExamName,
    string GradeName,
    string CampusName,
    DateTime? ExamDate,
    TimeSpan? StartTime,
    TimeSpan? EndTime,
    decimal MaxMarks,
    decimal WeightagePercent,
    bool IsPublished);
