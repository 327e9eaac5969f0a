/*
 * Immutable record for one grade band, mapping a MinPercent-to-MaxPercent range to a grade name
 * and grade point.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record ExamGradeScaleResponse(
    long GradeScaleId,
    long GradeSchemeId,
    string SchemeName,
    long AcademicYearId,
    string AcademicYearName,
    long? CampusId,
    string CampusName,
    string GradeName,
    decimal MinPercent,
    decimal MaxPercent,
    decimal GradePoint,
    string? Remarks);
