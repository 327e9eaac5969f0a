namespace BelbeTro.Web.Client.Features.Academics.Models;

/// <summary>
/// Capacity, DisciplineId and DisciplineName may be null; the discipline pair defaults to null.
/// </summary>
public sealed record SectionResponse(
    long SectionId,
    long CampusId,
    string CampusName,
    long GradeLevelId,
    string GradeName,
    string SectionName,
    int? Capacity,
    bool IsActive,
    long? DisciplineId = null,
    string? DisciplineName = null);
