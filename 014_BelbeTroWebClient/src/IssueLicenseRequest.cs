namespace BelbeTro.Web.Client;

/// <summary>
/// The DateTime Kind sets the JSON offset: Utc writes Z, Unspecified writes none.
/// </summary>
public sealed record IssueLicenseRequest(
    long AssignmentId,
    DateTime ValidFrom,
    DateTime? ValidUntil,
    string InstallationId,
    string OwnerPassword
);
