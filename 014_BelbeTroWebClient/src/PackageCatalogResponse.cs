namespace BelbeTro.Web.Client;

/// <summary>
/// Positional parameter names become the JSON property names, so renaming one stops it binding to
/// the server payload.
/// </summary>
public sealed record PackageCatalogResponse(
    IReadOnlyCollection<LicenseComponentResponse> Components,
    IReadOnlyCollection<SalePackageResponse> Packages);

public sealed record PublicPricingCatalogResponse(
    decimal PkrPerUsd,
    string CurrencyNote,
    IReadOnlyCollection<PublicPricingPlanResponse> Plans);

public sealed record PublicPricingPlanResponse(
    long SalePackageId,
    string PackageCode,
    string PackageName,
    string Description,
    decimal PricePkrPerStudent,
    decimal PriceUsdPerStudent,
    IReadOnlyCollection<PublicPricingFeatureResponse> Features);

public sealed record PublicPricingFeatureResponse(
    string ComponentKey,
    string ComponentName,
    string Description);

public sealed record CreateStripeCheckoutRequest(
    long SalePackageId,
    int StudentCapacity,
    string SchoolName,
    string ContactName,
    string Email,
    string Phone);

/// <summary>
/// CheckoutUrl is the payment page; OrderId identifies the order it creates.
/// </summary>
public sealed record CreateStripeCheckoutResponse(Guid OrderId, string CheckoutUrl);
