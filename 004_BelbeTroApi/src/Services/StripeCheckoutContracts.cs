/*
 * Immutable records that carry checkout input and output: a per-student purchase request, a
 * marketplace subscription request built from priced component lines, and the created order's id
 * with its checkout URL. Optional members default to null when callers omit them.
 */
namespace BelbeTro.Api.Services;

public sealed record CreateStripeCheckoutRequest(
    long SalePackageId,
    int StudentCapacity,
    string SchoolName,
    string ContactName,
    string Email,
    string Phone,
    decimal? PricePkrPerStudentOverride = null,
    string? SuccessPath = null,
    string? CancelPath = null);

/// <summary>
/// The price here is a whole number of cents, unlike the request's decimal TotalMonthlyUsd.
/// </summary>
public sealed record MarketplaceSubscriptionLineItem(
    string ComponentKey,
    string ComponentName,
    long UnitAmountCents);

public sealed record CreateMarketplaceSubscriptionCheckoutRequest(
    long SalePackageId,
    string SchoolName,
    string ContactName,
    string Email,
    string Phone,
    string DeliveryMode,
    IReadOnlyCollection<MarketplaceSubscriptionLineItem> LineItems,
    decimal TotalMonthlyUsd,
    IReadOnlyCollection<string> ComponentKeys,
    string? SuccessPath = null,
    string? CancelPath = null);

public sealed record CreateStripeCheckoutResponse(Guid OrderId, string CheckoutUrl);
