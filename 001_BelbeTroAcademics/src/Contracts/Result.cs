/*
 * Defines immutable record types for a campus crosstab of teachers against subjects, with
 * allocation suggestions, and for reading and saving a campus's working days; records give value
 * equality and positional construction.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record TeacherSubjectAllocationSuggestionResponse(
    long SectionId,
    string GradeName,
    string SectionName,
    long SubjectId,
    string SubjectName,
    long StaffId,
    string TeacherName,
    int FreePeriodCount,
    string Detail);

/// <summary>
/// SectionSubjects and WorkingDays default to null, so callers may omit them and readers must
/// handle null; AcademicYearId may also be null.
/// </summary>
public sealed record TeacherSubjectCrosstabResponse(
    long CampusId,
    string CampusName,
    long? AcademicYearId,
    string AcademicYearName,
    IReadOnlyCollection<TeacherSubjectCrosstabColumnResponse> Columns,
    IReadOnlyCollection<TeacherSubjectCrosstabTeacherResponse> Teachers,
    IReadOnlyCollection<TeacherSubjectCrosstabCellResponse> Cells,
    IReadOnlyCollection<TeacherSubjectCrosstabUnassignedResponse> UnassignedSubjects,
    IReadOnlyCollection<TeacherSubjectAllocationSuggestionResponse> Suggestions,
    IReadOnlyCollection<TeacherSubjectSectionCoverageResponse>? SectionSubjects = null,
    IReadOnlyCollection<int>? WorkingDays = null);

public sealed record CampusWorkingDaysResponse(
    long CampusId,
    string CampusName,
    IReadOnlyCollection<int> WorkingDays);

/// <summary>
/// Carries only the campus id; the response adds the campus name.
/// </summary>
public sealed record SaveCampusWorkingDaysRequest(
    long CampusId,
    IReadOnlyCollection<int> WorkingDays);
