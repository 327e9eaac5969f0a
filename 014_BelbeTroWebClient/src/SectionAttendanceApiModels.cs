using System.Text.Json.Serialization;

namespace BelbeTro.Web.Client;

/// <summary>
/// Each option pairs one campus, grade and section, so campuses and grades repeat across sections.
/// </summary>
public sealed record AttendanceSectionFilterOptionResponse(
    long CampusId,
    string CampusName,
    long GradeLevelId,
    string GradeName,
    long SectionId,
    string SectionName
);

public sealed record SectionAttendanceStudentResponse(
    long StudentId,
    string StudentCode,
    string StudentName,
    string RollNumber,
    string Status
);

/// <summary>
/// System.Text.Json writes DateOnly as yyyy-MM-dd.
/// </summary>
public sealed record SectionAttendanceResponse(
    long CampusId,
    long GradeLevelId,
    long SectionId,
    string SectionName,
    DateOnly AttendanceDate,
    IReadOnlyCollection<SectionAttendanceStudentResponse> Students
);

public sealed record SaveSectionAttendanceStudentRequest(
    long StudentId,
    string Status
);
