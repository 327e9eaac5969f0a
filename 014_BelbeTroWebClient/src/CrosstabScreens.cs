namespace BelbeTro.Web.Client;

public sealed record AttendanceCrosstabRowResponse(
    long CampusId,
    string CampusName,
    long GradeLevelId,
    string GradeName,
    long SectionId,
    string SectionName,
    int ActiveStudents,
    int Recorded,
    IReadOnlyCollection<AttendanceCrosstabStatusResponse> Statuses);

/// <summary>
/// Each row gives one section's status breakdown for the StartDate to EndDate range.
/// </summary>
public sealed record AttendanceCrosstabResponse(
    DateOnly StartDate,
    DateOnly EndDate,
    IReadOnlyCollection<string> StatusColumns,
    IReadOnlyCollection<AttendanceCrosstabRowResponse> Rows);

/// <summary>
/// MonthlyFeeOffer is null when no fee was offered, so displays must handle a missing value
/// distinctly from zero.
/// </summary>
public sealed record AdmissionGridRowResponse(
    long AdmissionRequestId,
    string AdmissionNumber,
    string ApplicantName,
    string GuardianName,
    string CampusName,
    string GradeName,
    string Status,
    DateOnly RequestDate,
    decimal? MonthlyFeeOffer);
