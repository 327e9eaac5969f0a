/*
 * Immutable records carrying student summaries, created-entity results and parent request data.
 */
namespace BelbeTro.Students.Contracts;

public sealed record StudentSummaryResponse(
    long StudentId,
    string StudentCode,
    string FullName,
    string Campus,
    string Grade,
    string Section,
    bool IsActive);

/// <summary>
/// One shape for reporting a created record: its Id plus the EntityName string.
/// </summary>
public sealed record StudentEntityCreatedResponse(
    long Id,
    string EntityName);

/// <summary>
/// IsActive defaults to true when omitted; Email, PrimaryPhone and Profession may be null.
/// </summary>
public sealed record CreateParentRequest(
    string ParentCode,
    string FirstName,
    string LastName,
    string? Email,
    string? PrimaryPhone,
    string? Profession,
    bool IsActive = true);

/// <summary>
/// Every field is nullable, so a request can carry any subset of parent details.
/// </summary>
public sealed record StudentParentDetailsRequest(
    string? FirstName,
    string? LastName,
    string? NationalId,
    string? PrimaryPhone,
    string? Occupation,
    string? Profession,
    string? Education,
    decimal? MonthlyIncome);
