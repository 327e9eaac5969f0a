/*
 * Immutable record of new-user input; Password and PersonId may be null.
 */
namespace BelbeTro.Identity.Contracts;

public sealed record CreateUserRequest(
    string Username,
    string? Password,
    long? PersonId,
    bool MustChangePassword,
    bool IsActive);
