namespace BelbeTro.Web.Client;

public sealed record ComponentLicenseKeyResponse(
    string ComponentKey,
    string ComponentName,
    string LicenseKey
);

/// <summary>
/// ComponentKeys holds one entry per component, each with its own license key.
/// </summary>
public sealed record IssuedLicenseResponse(
    long IssuedLicenseId,
    string LicenseNumber,
    string LicensePayload,
    string Signature,
    string PublicKeyThumbprint,
    IReadOnlyCollection<ComponentLicenseKeyResponse> ComponentKeys
);
