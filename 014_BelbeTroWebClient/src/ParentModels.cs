using System.Collections.Generic;

namespace BelbeTro.Web.Client;

public sealed record ParentRowResponse(
    long ParentId,
    string ParentCode,
    string ParentName,
    string? Email,
    string? PrimaryPhone,
    string? Profession,
    bool IsActive,
    IReadOnlyCollection<ParentStudentScopeResponse> StudentScopes);

/// <summary>
/// SectionId is nullable, so a student scope may carry no section.
/// </summary>
public sealed record ParentStudentScopeResponse(
    long StudentId,
    long CampusId,
    long GradeLevelId,
    long? SectionId);
