/*
 * Immutable response records for a parent row and the students that parent is linked to.
 */
namespace BelbeTro.Students.Contracts;

public sealed record ParentRowResponse(
    long ParentId,
    string ParentCode,
    string ParentName,
    string Email,
    string PrimaryPhone,
    string Profession,
    bool IsActive,
    IReadOnlyCollection<ParentStudentScopeResponse> StudentScopes);

/// <summary>
/// SectionId may be null, unlike the other identifiers.
/// </summary>
public sealed record ParentStudentScopeResponse(
    long StudentId,
    long CampusId,
    long GradeLevelId,
    long? SectionId);
