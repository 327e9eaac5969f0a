/*
 * Defines request and response records for exam marks and timetables, with data annotations
 * bounding ids, text lengths, numeric ranges and collection sizes.
 */
using System.ComponentModel.DataAnnotations;

namespace BelbeTro.Academics.Contracts;

/// <summary>
/// Carries the id and entity name of a mutated exam record.
/// </summary>
public sealed record ExamMutationResponse(long Id, string EntityName);

/// <summary>
/// All marks and grade fields are nullable; when null, RangeAttribute passes them. IsPublished
/// defaults to false when omitted.
/// </summary>
public sealed record CreateExamMarkRequest(
    [property: Range(1, long.MaxValue)] long ExamId,
    [property: Range(1, long.MaxValue)] long StudentId,
    [property: Range(1, long.MaxValue)] long SubjectId,
    [property: Range(0, 999.99)] decimal? TheoryMarks,
    [property: Range(0, 999.99)] decimal? PracticalMarks,
    [property: Range(0, 999.99)] decimal? TotalMarks,
    [property: StringLength(30)] string? GradeName,
    [property: Range(0, 99.99)] decimal? GradePoint,
    [property: StringLength(200)] string? Remarks,
    [property: Range(1, long.MaxValue)] long? EnteredByStaffId,
    bool IsPublished = false);

/// <summary>
/// SectionId may be null, since RangeAttribute accepts null. At least one working day is required,
/// and day values themselves are unbounded.
/// </summary>
public sealed record CreateTimetableRequest(
    [property: Range(1, long.MaxValue)] long AcademicYearId,
    [property: Range(1, long.MaxValue)] long CampusId,
    [property: Range(1, long.MaxValue)] long GradeLevelId,
    [property: Range(1, long.MaxValue)] long? SectionId,
    [property: Required, StringLength(120)] string TimetableName,
    bool IsPublished,
    [property: Required, MinLength(1)] IReadOnlyCollection<int> WorkingDays,
    [property: Range(1, 12)] int PeriodCount,
    TimeOnly FirstPeriodStart,
    [property: Range(30, 120)] int PeriodDurationMinutes);
