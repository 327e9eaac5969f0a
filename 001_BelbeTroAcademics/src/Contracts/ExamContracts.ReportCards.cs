/*
 * Positional records that carry exam results: one report card per student, and one summary of
 * pass, fail and percentage figures.
 */
namespace BelbeTro.Academics.Contracts;

/// <summary>
/// GradeName and PositionInClass are nullable, so a card can be returned without a grade or class
/// rank.
/// </summary>
public sealed record ExamReportCardResponse(
    long ReportCardId,
    long StudentId,
    string StudentCode,
    string StudentName,
    decimal TotalMarks,
    decimal Percentage,
    string? GradeName,
    int? PositionInClass,
    decimal AttendancePercent,
    string Status,
    string VerificationCode);

/// <summary>
/// Passed and Failed are separate counts alongside Students.
/// </summary>
public sealed record ExamAnalyticsResponse(
    int Students,
    int Passed,
    int Failed,
    decimal PassPercent,
    decimal AveragePercent,
    decimal HighestPercent,
    decimal LowestPercent);
