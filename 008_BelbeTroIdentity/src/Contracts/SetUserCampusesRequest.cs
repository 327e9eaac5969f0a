/*
 * Immutable request carrying one user id and a read-only collection of campus ids.
 */
namespace BelbeTro.Identity.Contracts;

public sealed record SetUserCampusesRequest(
    long UserId,
    IReadOnlyCollection<long> CampusIds);
