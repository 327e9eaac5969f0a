namespace BelbeTro.Academics.Contracts;

/// <summary>
/// One row of the exam report card listing. Flattens the report card
/// header with the exam-term / campus / grade / section / student details.
/// </summary>
public sealed record ExamReportCardRowResponse(
    long ReportCardId,
    long ExamTermId,
    string TermName,
    long CampusId,
    string CampusName,
    long GradeLevelId,
    string GradeName,
    long? SectionId,
    string? SectionName,
    long StudentId,
    string StudentCode,
    string StudentName,
    string? RollNumber,
    decimal TotalMarks,
    decimal Percentage,
    string ResultGrade,
    int? PositionInClass,
    decimal AttendancePercent,
    string Status,
    DateTime GeneratedAt,
    DateTime? PublishedAt);
