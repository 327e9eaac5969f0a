/*
 * Request and response records for marking attendance: section filter options, one section's
 * roster and marks for a day, a batch save for a section, a single student's mark, and absence
 * types. Every status travels as free text rather than an enum.
 */
namespace BelbeTro.Attendance.Contracts;

public sealed record AttendanceSectionFilterOptionResponse(
    long CampusId,
    string CampusName,
    long GradeLevelId,
    string GradeName,
    long SectionId,
    string SectionName);

public sealed record SectionAttendanceStudentResponse(
    long StudentId,
    string StudentCode,
    string StudentName,
    string RollNumber,
    string Status);

/// <summary>
/// The roster for one section on one date, one entry per student with that student's current status
/// text.
/// </summary>
public sealed record SectionAttendanceResponse(
    long CampusId,
    long GradeLevelId,
    long SectionId,
    string SectionName,
    DateOnly AttendanceDate,
    IReadOnlyCollection<SectionAttendanceStudentResponse> Students);

public sealed record SaveSectionAttendanceStudentRequest(
    long StudentId,
    string Status);

/// <summary>
/// Saves the marks of a whole section for one date. Each student entry pairs a student id with a
/// status, and SourceMethod applies to the whole batch.
/// </summary>
public sealed record SaveSectionAttendanceRequest(
    long CampusId,
    long GradeLevelId,
    long SectionId,
    DateOnly AttendanceDate,
    string SourceMethod,
    IReadOnlyCollection<SaveSectionAttendanceStudentRequest> Students);

/// <summary>
/// StudentsMarked is a count for the saved section and date; the student-level results are not
/// returned.
/// </summary>
public sealed record SaveSectionAttendanceResponse(
    long SectionId,
    DateOnly AttendanceDate,
    int StudentsMarked,
    string Message);

/// <summary>
/// One student's mark for one day; without CampusId the student's current campus and section are
/// used. SourceMethod is also kept as the session's remarks.
/// </summary>
public sealed record MarkAttendanceRequest(
    long StudentId,
    long? CampusId,
    long? SectionId,
    DateOnly AttendanceDate,
    string Status,
    string SourceMethod);

/// <summary>
/// The outcome for a single marked student, with a text message alongside the stored status.
/// </summary>
public sealed record AttendanceResultResponse(
    long StudentId,
    DateOnly AttendanceDate,
    string Status,
    string Message);

public sealed record AbsenceTypeResponse(
    long AbsenceTypeId,
    string AbsenceTypeName,
    bool IsActive);

public sealed record CreateAbsenceTypeRequest(
    string AbsenceTypeName,
    bool IsActive);
