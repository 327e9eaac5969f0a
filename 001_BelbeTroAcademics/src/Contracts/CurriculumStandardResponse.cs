/*
 * Immutable records carry curriculum standards out to callers and carry the input for creating
 * one.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record CurriculumStandardResponse(
    long StandardId,
    string Framework,
    string Code,
    string Title,
    string? Description,
    long? SubjectId,
    long? GradeLevelId,
    bool IsActive);

/// <summary>
/// Holds the same fields as the response except StandardId and IsActive.
/// </summary>
public sealed record CreateCurriculumStandardRequest(
    string Framework,
    string Code,
    string Title,
    string? Description,
    long? SubjectId,
    long? GradeLevelId);
