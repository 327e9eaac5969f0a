/*
 * Immutable user record with credentials, names, optional contact and trial fields, roles and
 * permissions; TrialSchoolName defaults to null.
 */
namespace BelbeTro.Identity.Domain;

/// <summary>
/// Record equality compares the Roles and Permissions arrays by reference, not by their contents.
/// </summary>
public sealed record IdentityUserRecord(
    long UserId,
    long? PersonId,
    string Username,
    string PasswordHash,
    string PasswordSalt,
    string FirstName,
    string LastName,
    string? Email,
    string? PrimaryPhone,
    DateTime? TrialExpiresAt,
    string[] Roles,
    string[] Permissions,
    string? TrialSchoolName = null);
