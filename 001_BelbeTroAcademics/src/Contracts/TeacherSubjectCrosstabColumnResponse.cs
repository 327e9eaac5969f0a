namespace BelbeTro.Academics.Contracts;

/// <summary>
/// One section column of the teacher-subject crosstab.
/// </summary>
public sealed record TeacherSubjectCrosstabColumnResponse(
    long SectionId,
    long GradeLevelId,
    string GradeName,
    string SectionName,
    long? DisciplineId,
    string? DisciplineName);
