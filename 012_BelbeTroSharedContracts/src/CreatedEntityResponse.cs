namespace BelbeTro.Shared.Contracts;

/// <summary>
/// Id is the new or updated row's key; EntityName is the name it was saved under.
/// </summary>
public sealed record CreatedEntityResponse(long Id, string EntityName);
