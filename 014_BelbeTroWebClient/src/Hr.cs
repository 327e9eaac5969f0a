using System.Net.Http.Json;
using System.Text.Json.Serialization;

namespace BelbeTro.Web.Client;

// --------------------------------------------------------------------
// Responses
// --------------------------------------------------------------------

public sealed record StaffDesignationResponse(
    long DesignationId,
    string DesignationName,
    string StaffCategory,
    bool IsTeachingStaff);

/// <summary>
/// Fields absent from the JSON are left at their defaults: null for the strings, 0 for BaseSalary,
/// false for the flags.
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
/// Parameter names become the JSON property names, so renaming one changes the request body.
/// </summary>
public sealed record CreateWarehouseRequest(
    long CampusId,
    string WarehouseName,
    string? Location,
    bool IsActive);
