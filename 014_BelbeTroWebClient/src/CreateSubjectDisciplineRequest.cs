namespace BelbeTro.Web.Client;

/// <summary>
/// SubjectIds is a collection, so record equality compares it by reference rather than by its ids.
/// </summary>
public sealed record CreateSubjectDisciplineRequest(
    string DisciplineCode,
    string DisciplineName,
    string Description,
    bool IsActive,
    IReadOnlyCollection<long> SubjectIds);
