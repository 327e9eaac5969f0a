/*
 * Shapes for the component catalogue and sale packages: components with their dependencies,
 * package summaries and details, the save request, validation results, and a public price list per
 * student in two currencies.
 */
namespace BelbeTro.Licensing.Contracts;

/// <summary>
/// Positional parameter names become the JSON property names, so renaming one stops it binding to
/// the other side's payload.
/// </summary>
public sealed record LicenseDependencyResponse(
    string ComponentKey,
    string ComponentName,
    string Remarks);

/// <summary>
/// Dependencies carries LicenseDependencyResponse rows, each naming another component by key and
/// name, with a remark.
/// </summary>
public sealed record LicenseComponentResponse(
    long ComponentId,
    string ComponentKey,
    string ComponentName,
    string? Description,
    bool IsCore,
    int SortOrder,
    IReadOnlyCollection<LicenseDependencyResponse> Dependencies);

public sealed record PackageCatalogResponse(
    IReadOnlyCollection<LicenseComponentResponse> Components,
    IReadOnlyCollection<SalePackageResponse> Packages);

/// <summary>
/// The summary carries only ComponentCount. SalePackageDetailResponse carries the component keys
/// themselves.
/// </summary>
public sealed record SalePackageResponse(
    long SalePackageId,
    string PackageCode,
    string PackageName,
    string Description,
    string Status,
    int ComponentCount,
    DateTime UpdatedAt);

public sealed record SalePackageDetailResponse(
    long SalePackageId,
    string PackageCode,
    string PackageName,
    string Description,
    string Status,
    IReadOnlyCollection<string> ComponentKeys);

/// <summary>
/// A null AssignmentId saves a new sale package; a value names the package to update.
/// </summary>
public sealed record SaveSalePackageRequest(
    long? AssignmentId,
    string PackageCode,
    string PackageName,
    string? PackageDescription,
    IReadOnlyCollection<string> ComponentKeys);

/// <summary>
/// Every field is nullable, so a remark may name a component, the component it requires, both or
/// neither, and may carry only text.
/// </summary>
public sealed record PackageValidationRemark(string? ComponentKey, string? ComponentName, string? RequiredComponentKey, string? RequiredComponentName, string? Remarks);

/// <summary>
/// IsValid is a separate flag from Remarks, and nothing in this record ties an empty Remarks list
/// to IsValid being true.
/// </summary>
public sealed record PackageValidationResponse(bool IsValid, IReadOnlyCollection<PackageValidationRemark> Remarks);

public sealed record PublicPricingCatalogResponse(
    decimal PkrPerUsd,
    string CurrencyNote,
    IReadOnlyCollection<PublicPricingPlanResponse> Plans);

/// <summary>
/// Each plan states a per-student price in both PKR and USD. PkrPerUsd sits on the catalogue, and
/// this record does not check the two prices against it.
/// </summary>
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
    string? Description);
