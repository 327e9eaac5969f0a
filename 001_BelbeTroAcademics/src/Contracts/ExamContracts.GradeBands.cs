/*
 * Defines the request for replacing a grade scheme's bands; data annotations bound each band's
 * name length, percent range and grade point.
 */
using System.ComponentModel.DataAnnotations;

namespace BelbeTro.Academics.Contracts;

public sealed record ExamGradeBandRequest(
    [property: Required, StringLength(30)] string GradeName,
    [property: Range(0, 100)] decimal MinPercent,
    [property: Range(0, 100)] decimal MaxPercent,
    [property: Range(0, 99.99)] decimal GradePoint,
    [property: StringLength(100)] string? Remarks);

/// <summary>
/// GradeSchemeId must be positive, and the band collection must be present and hold at least one
/// band.
/// </summary>
public sealed record ReplaceExamGradeScaleRequest(
    [property: Range(1, long.MaxValue)] long GradeSchemeId,
    [property: Required, MinLength(1)] IReadOnlyCollection<ExamGradeBandRequest> Bands);
