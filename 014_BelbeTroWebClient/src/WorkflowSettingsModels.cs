namespace BelbeTro.Web.Client;

/// <summary>
/// System.Text.Json fills this record through its constructor parameter names, so renaming a
/// parameter changes the JSON key it reads.
/// </summary>
public sealed record SchoolDocumentResponse(
    long IssueId,
    string CertificateNumber,
    string DocumentType,
    DateTime IssueDate,
    string? SubjectCode,
    string? SubjectName,
    string? CampusName,
    string? GradeName,
    string? SectionName,
    string? DesignationName,
    DateTime? AdmissionDate,
    DateTime? LeavingDate,
    DateTime? JoinDate,
    DateTime? ExperienceEndDate,
    string? Purpose,
    string? LeavingReason,
    string? Conduct,
    string? Gender,
    string? SignatoryName,
    string? SignatoryTitle);

/// <summary>
/// Day counts are decimal, so fractional days are kept without rounding.
/// </summary>
public sealed record LeaveBalanceResponse(
    long StaffId,
    long LeaveTypeId,
    string LeaveTypeName,
    int EntitlementYear,
    decimal EntitledDays,
    decimal ReservedDays,
    decimal ConsumedDays,
    decimal AvailableDays);
