/*
 * Immutable response pairing a campus id with its campus name.
 */
namespace BelbeTro.Identity.Contracts;

public sealed record UserCampusAccessResponse(
    long CampusId,
    string CampusName);
