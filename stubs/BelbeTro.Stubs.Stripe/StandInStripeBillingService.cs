// Stand-in for the Stripe billing service (Stripe Checkout Sessions and webhooks), which cannot be
// reached here. It implements 004's IStripeBillingService and is compiled into the API project.
// It answers unpaid: a checkout it creates is never paid, and no webhook marks an order paid.
using BelbeTro.Api.Services;
using Microsoft.Extensions.Configuration;

namespace BelbeTro.Stubs.Stripe;

public sealed class StandInStripeBillingService : IStripeBillingService
{
    private readonly IConfiguration _configuration;

    public StandInStripeBillingService(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    public Task<CreateStripeCheckoutResponse> CreateCheckoutAsync(CreateStripeCheckoutRequest request, CancellationToken cancellationToken)
        => Task.FromResult(Open(request.CancelPath));

    public Task<CreateStripeCheckoutResponse> CreateMarketplaceSubscriptionCheckoutAsync(CreateMarketplaceSubscriptionCheckoutRequest request, CancellationToken cancellationToken)
        => Task.FromResult(Open(request.CancelPath));

    /// <summary>
    /// The stand-in holds no webhook secret, so no signature verifies and no event is applied.
    /// </summary>
    public Task HandleWebhookAsync(string payload, string signature, CancellationToken cancellationToken)
        => throw new global::Stripe.StripeException("The billing stand-in verifies no webhook signature; no order was marked paid.");

    /// <summary>
    /// No order is ever paid here, so there is nothing to fulfil.
    /// </summary>
    public Task RepairCheckoutFulfillmentAsync(Guid orderId, CancellationToken cancellationToken)
        => throw new InvalidOperationException($"Order {orderId:D} has not been paid.");

    /// <summary>
    /// Opens an unpaid order and sends the buyer straight to the cancel page, since no payment page
    /// exists.
    /// </summary>
    private CreateStripeCheckoutResponse Open(string? cancelPath)
    {
        Guid orderId = Guid.NewGuid();
        string baseUrl = (_configuration["Stripe:ApplicationUrl"] ?? string.Empty).TrimEnd('/');
        string path = string.IsNullOrWhiteSpace(cancelPath) ? "/?checkout=cancelled" : cancelPath;
        return new CreateStripeCheckoutResponse(orderId, baseUrl + path);
    }
}
