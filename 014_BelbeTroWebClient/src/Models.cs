using System.ComponentModel.DataAnnotations;
using System.ComponentModel;

namespace BelbeTro.Web.Client;

/// <summary>
/// DisciplineId defaults to null, so a section without a discipline can leave it out.
/// </summary>
public sealed record CreateSectionRequest(
    long CampusId,
    long GradeLevelId,
    string SectionName,
    int? Capacity,
    bool IsActive,
    long? DisciplineId = null);

public sealed record SubjectResponse(
    long SubjectId,
    string SubjectCode,
    string SubjectName,
    decimal DefaultMaxMarks,
    bool IsPractical,
    bool IsActive);

public sealed record CreateSubjectRequest(
    string SubjectCode,
    string SubjectName,
    decimal DefaultMaxMarks,
    bool IsPractical,
    bool IsActive);

public sealed record SubjectDisciplineSubjectResponse(
    long SubjectId,
    string SubjectCode,
    string SubjectName,
    bool IsMandatory,
    int SortOrder);

/// <summary>
/// Record equality compares Subjects by reference, so two responses with the same subjects are
/// equal only if they share one collection instance.
/// </summary>
public sealed record SubjectDisciplineResponse(
    long DisciplineId,
    string DisciplineCode,
    string DisciplineName,
    string? Description,
    bool IsActive,
    int SubjectCount,
    int SectionCount,
    IReadOnlyCollection<SubjectDisciplineSubjectResponse> Subjects);
