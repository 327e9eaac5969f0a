namespace BelbeTro.Web.Client;

/// <summary>
/// Only SchoolName is required; every other field defaults to null when a caller omits it.
/// </summary>
public sealed record SchoolBrandingResponse(
    string SchoolName,
    string? SchoolAddress = null,
    string? LogoUrl = null,
    string? ThemeKey = null,
    string? ContactName = null,
    string? Email = null,
    string? Phone = null);

public sealed record LicenseDependencyResponse(
    string ComponentKey,
    string ComponentName,
    string Remarks);

public sealed record LicenseComponentResponse(
    long ComponentId,
    string ComponentKey,
    string ComponentName,
    string? Description,
    bool IsCore,
    int SortOrder,
    IReadOnlyCollection<LicenseDependencyResponse> Dependencies);

/// <summary>
/// Carries only a HasLogo flag, not the logo itself.
/// </summary>
public sealed record SaleCustomerResponse(
    long CustomerId,
    string CustomerCode,
    string SchoolName,
    string? SchoolAddress,
    string? ContactName,
    string? ContactEmail,
    string? ContactPhone,
    string? OtherInfo,
    bool HasLogo,
    bool IsActive);
