/*
 * Identity admin responses: id-name option pairs and the id and name of a newly created entity.
 */
namespace BelbeTro.Identity.Contracts;

public sealed record IdentityOptionResponse(long Id, string Name);

public sealed record IdentityAdminEntityCreatedResponse(long Id, string EntityName);
