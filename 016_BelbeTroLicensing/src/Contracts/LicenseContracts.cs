namespace BelbeTro.Licensing.Contracts;

/// <summary>
/// The DateTime Kind sets the JSON offset: Utc writes Z, Unspecified writes none. A null
/// ValidUntil issues a licence without an end date.
/// </summary>
public sealed record IssueLicenseRequest(
    long AssignmentId,
    DateTime ValidFrom,
    DateTime? ValidUntil,
    string InstallationId,
    string OwnerPassword);

public sealed record ComponentLicenseKeyResponse(
    string ComponentKey,
    string ComponentName,
    string LicenseKey);

/// <summary>
/// LicensePayload is the signed JSON text; Signature is its signature in Base64 and
/// PublicKeyThumbprint names the key that verifies it. ComponentKeys holds one signed key per
/// component.
/// </summary>
public sealed record IssuedLicenseResponse(
    long IssuedLicenseId,
    string LicenseNumber,
    string LicensePayload,
    string Signature,
    string PublicKeyThumbprint,
    IReadOnlyCollection<ComponentLicenseKeyResponse> ComponentKeys);

/// <summary>
/// Pairs one component license key with one installation for activation.
/// </summary>
public sealed record ActivateComponentRequest(string ComponentLicenseKey, string InstallationId);

public sealed record LicenseActivationResponse(
    string ComponentKey,
    string ComponentName,
    string SchoolName,
    string Status,
    DateTime ActivatedAt);

public sealed record ActiveComponentResponse(
    string ComponentKey,
    string ComponentName,
    string Status,
    DateTime ActivatedAt);

/// <summary>
/// A client route group supplied by a component.
/// </summary>
public sealed record LicensedRouteResponse(
    string ComponentKey,
    string RoutePrefix,
    bool IsActive);

/// <summary>
/// The current licence state used by the licence gate, client navigation and page guards.
/// </summary>
public sealed record LicenseStateResponse(
    bool EnforcementEnabled,
    string SchoolName,
    string SchoolAddress,
    bool HasLicensedLogo,
    IReadOnlyCollection<string> ActiveComponentKeys,
    IReadOnlyCollection<ActiveComponentResponse> Activations,
    IReadOnlyCollection<LicensedRouteResponse> Routes);

public sealed record SetLicenseEnforcementRequest(bool Enabled);

/// <summary>
/// LicenseJson is the license.json text a purchase or issuance hands out (an IssuedLicenseResponse);
/// AdminPassword becomes the root administrator's password.
/// </summary>
public sealed record InstallationBootstrapRequest(string LicenseJson, string AdminPassword);

public sealed record InstallationBootstrapResponse(
    long AssignmentId,
    string RootUsername,
    string SchoolName,
    string InstallationId,
    IReadOnlyCollection<string> ActivatedComponentKeys);

/// <summary>
/// The school identity stored with the active licence; LogoContent is empty when no logo was
/// supplied.
/// </summary>
public sealed record LicensedBranding(
    string SchoolName,
    string? SchoolAddress,
    byte[]? LogoContent,
    string? LogoContentType);
