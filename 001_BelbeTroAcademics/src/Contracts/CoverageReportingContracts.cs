/*
 * Immutable response records reporting how teachers cover subjects across grade sections,
 * including per-teacher capacity and free periods.
 */
namespace BelbeTro.Academics.Contracts;

/// <summary>
/// Everything after TeacherName is optional and defaults to null or zero when omitted.
/// </summary>
public sealed record TeacherSubjectCrosstabTeacherResponse(
    long StaffId,
    string TeacherName,
    long? PrimarySubjectId = null,
    string? PrimarySubjectName = null,
    string? AvailabilityTime = null,
    int WeeklyCapacity = 0,
    int AssignedPeriodCount = 0,
    int FreePeriodCount = 0,
    string? FreePeriodSummary = null,
    IReadOnlyCollection<FreePeriodSlotResponse>? FreeSlots = null);

/// <summary>
/// Subject names come as one string, while direct and inherited subject IDs are kept in separate
/// collections.
/// </summary>
public sealed record TeacherSubjectCrosstabCellResponse(
    long StaffId,
    string TeacherName,
    long SectionId,
    string SubjectNames,
    IReadOnlyCollection<long> DirectSubjectIds,
    IReadOnlyCollection<long> InheritedSubjectIds);

public sealed record TeacherSubjectCrosstabUnassignedResponse(
    long SectionId,
    string GradeName,
    string SectionName,
    long SubjectId,
    string SubjectName);

/// <summary>
/// StaffId and TeacherName are nullable, so a row can describe a section-subject pair with no
/// teacher.
/// </summary>
public sealed record TeacherSubjectSectionCoverageResponse(
    long SectionId,
    long GradeLevelId,
    string GradeName,
    string SectionName,
    long SubjectId,
    string SubjectName,
    long? StaffId,
    string? TeacherName);
