namespace BelbeTro.Licensing.Contracts;

/// <summary>
/// Prices use decimal so cent amounts stay exact, unlike double.
/// </summary>
public sealed record MarketplaceModulePriceResponse(
    string ComponentKey,
    string ComponentName,
    string? Description,
    string Category,
    bool IsCore,
    bool IsBillable,
    int SortOrder,
    decimal MonthlyPriceUsd,
    IReadOnlyCollection<string> RequiredComponentKeys);

public sealed record MarketplaceCatalogResponse(
    decimal DefaultMonthlyPriceUsd,
    string CurrencyNote,
    IReadOnlyCollection<MarketplaceModulePriceResponse> Modules);

public sealed record MarketplaceQuoteRequest(IReadOnlyCollection<string> ComponentKeys);

/// <summary>
/// IsRequired marks a line the buyer did not pick: added as a dependency or always included.
/// </summary>
public sealed record MarketplaceQuoteLine(
    string ComponentKey,
    string ComponentName,
    decimal MonthlyPriceUsd,
    bool IsBillable,
    bool IsRequired);

public sealed record MarketplaceQuoteResponse(
    IReadOnlyCollection<string> ResolvedComponentKeys,
    IReadOnlyCollection<MarketplaceQuoteLine> Lines,
    int BillableModuleCount,
    decimal TotalMonthlyUsd);

public sealed record CreateMarketplaceCheckoutRequest(
    IReadOnlyCollection<string> ComponentKeys,
    string SchoolName,
    string ContactName,
    string Email,
    string Phone,
    string DeliveryMode);

/// <summary>
/// License is null until the order has been fulfilled.
/// </summary>
public sealed record MarketplacePurchaseStatusResponse(
    Guid OrderId,
    string Status,
    string? BillingMode,
    string? DeliveryMode,
    string? StripeSubscriptionId,
    long? AssignmentId,
    long? IssuedLicenseId,
    string? DownloadToken,
    string PackageStatus,
    string? DownloadUrl,
    IReadOnlyCollection<string> ComponentKeys,
    IssuedLicenseResponse? License);

public sealed record MarketplaceAdminPriceRow(
    string ComponentKey,
    string ComponentName,
    decimal MonthlyPriceUsd,
    bool IsBillable,
    DateTime UpdatedAt);

public sealed record MarketplacePricingWorkspaceResponse(
    decimal DefaultMonthlyPriceUsd,
    IReadOnlyCollection<MarketplaceAdminPriceRow> Prices);

/// <summary>
/// ComponentKey pairs this update with a MarketplaceAdminPriceRow.
/// </summary>
public sealed record MarketplacePriceUpdateItem(
    string ComponentKey,
    decimal MonthlyPriceUsd,
    bool IsBillable);

public sealed record UpdateMarketplacePricingRequest(IReadOnlyCollection<MarketplacePriceUpdateItem> Prices);

/// <summary>
/// A shared installer or cloud pack as published on this API; the file fields are null while
/// IsAvailable is false.
/// </summary>
public sealed record MarketplaceSharedInstallerInfo(
    bool IsAvailable,
    string? Version,
    string? FileName,
    long? FileSizeBytes,
    DateTime? UploadedAt,
    string? DownloadUrl,
    string Message);
