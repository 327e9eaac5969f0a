/*
 * Immutable positional record carrying the key, module and description for a new permission.
 */
namespace BelbeTro.Identity.Contracts;

public sealed record CreatePermissionRequest(
    string PermissionKey,
    string ModuleName,
    string Description);
