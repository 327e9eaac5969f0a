/*
 * Request and response records for staff designations, staff members, new staff and transport
 * routes. They hold data only. The staff response carries display names for the person, campus,
 * designation and subject next to their ids.
 */
namespace BelbeTro.AdminSettings.Contracts;

public sealed record StaffDesignationResponse(
    long DesignationId,
    string DesignationName,
    string StaffCategory,
    bool IsTeachingStaff);

/// <summary>
/// Nearly every text field is nullable. JoinDate comes back as a DateTime, while CreateStaffRequest
/// sends it as a DateOnly.
/// </summary>
public sealed record StaffMemberResponse(
    long StaffId,
    long PersonId,
    string? StaffCode,
    string? FirstName,
    string? LastName,
    string? StaffName,
    string? Email,
    string? PrimaryPhone,
    long CampusId,
    string? CampusName,
    long DesignationId,
    string? DesignationName,
    bool IsTeachingStaff,
    DateTime? JoinDate,
    string? EmploymentStatus,
    string? SalaryMode,
    decimal BaseSalary,
    string? BiometricEmployeeCode,
    bool IsActive,
    long? PrimarySubjectId,
    string? PrimarySubjectName,
    string? AvailabilityTime);

/// <summary>
/// StaffCategory may be omitted here, but the designation response always carries one.
/// </summary>
public sealed record CreateStaffDesignationRequest(
    string DesignationName,
    string? StaffCategory,
    bool IsTeachingStaff);

public sealed record CreateTransportationRouteRequest(
    long CampusId,
    string RouteName,
    decimal RouteFee,
    bool IsActive);

/// <summary>
/// PrimarySubjectId and AvailabilityTime have default values, so a caller building the request can
/// leave both out.
/// </summary>
public sealed record CreateStaffRequest(
    string? StaffCode,
    long CampusId,
    long DesignationId,
    string FirstName,
    string? LastName,
    string? Email,
    string? PrimaryPhone,
    DateOnly? JoinDate,
    string EmploymentStatus,
    string SalaryMode,
    decimal BaseSalary,
    string? BiometricEmployeeCode,
    bool IsActive,
    long? PrimarySubjectId = null,
    string? AvailabilityTime = null);
