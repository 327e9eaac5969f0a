namespace BelbeTro.Web.Client;

/// <summary>
/// Holds only the destination placement; Remarks is the only member allowed null.
/// </summary>
public sealed record StudentPromotionRowResponse(
    long PromotionId,
    long StudentId,
    string StudentCode,
    string StudentName,
    string ToAcademicYear,
    string ToCampus,
    string ToGrade,
    string ToSection,
    DateOnly PromotedOn,
    string? Remarks);
