using System;
using System.Collections.Generic;

namespace BelbeTro.Web.Client;

/// <summary>
/// System.Text.Json takes JSON property names from these parameter names, so renaming one changes
/// the request body's field names.
/// </summary>
public sealed record CreateMarketplaceCheckoutRequest(
    IReadOnlyCollection<string> ComponentKeys,
    string SchoolName,
    string ContactName,
    string Email,
    string Phone,
    string DeliveryMode);

/// <summary>
/// Nullable members may be null in the response; License is declared non-nullable.
/// </summary>
public sealed record MarketplacePurchaseStatusResponse(
    Guid OrderId,
    string Status,
    string BillingMode,
    string DeliveryMode,
    string? StripeSubscriptionId,
    long? AssignmentId,
    long? IssuedLicenseId,
    string? DownloadToken,
    string PackageStatus,
    string? DownloadUrl,
    IReadOnlyCollection<string> ComponentKeys,
    IssuedLicenseResponse License);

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
