namespace BelbeTro.Web.Client.Features.Academics.Models;

public sealed record GradeLevelResponse(
    long GradeLevelId,
    string GradeName,
    int SortOrder,
    bool IsActive);

/// <summary>
/// Carries the response's fields except GradeLevelId.
/// </summary>
public sealed record CreateGradeLevelRequest(
    string GradeName,
    int SortOrder,
    bool IsActive);
