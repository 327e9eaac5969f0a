namespace BelbeTro.Web.Client;

/// <summary>
/// Every field but IsActive may be null; IsActive always needs a value.
/// </summary>
public sealed record CreateParentRequest(
    string? ParentCode,
    string? FirstName,
    string? LastName,
    string? Email,
    string? PrimaryPhone,
    string? Profession,
    bool IsActive);
