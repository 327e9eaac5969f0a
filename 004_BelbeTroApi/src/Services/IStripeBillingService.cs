/*
 * Declares Stripe billing: creating checkout sessions for a plain purchase or a marketplace
 * subscription, handling webhooks, and re-running fulfillment for an order.
 */
namespace BelbeTro.Api.Services;

/// <summary>
/// Orchestration seam for Stripe Checkout Sessions and webhook reconciliation.
/// </summary>
public interface IStripeBillingService
{
    Task<CreateStripeCheckoutResponse> CreateCheckoutAsync(
        CreateStripeCheckoutRequest request,
        CancellationToken cancellationToken);

    Task<CreateStripeCheckoutResponse> CreateMarketplaceSubscriptionCheckoutAsync(
        CreateMarketplaceSubscriptionCheckoutRequest request,
        CancellationToken cancellationToken);

    /// <summary>
    /// Takes the raw payload together with its signature, because Stripe signs the unmodified
    /// request body.
    /// </summary>
    Task HandleWebhookAsync(
        string payload,
        string signature,
        CancellationToken cancellationToken);

    Task RepairCheckoutFulfillmentAsync(Guid orderId, CancellationToken cancellationToken);
}
