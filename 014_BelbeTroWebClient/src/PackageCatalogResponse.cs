/*
 * Two immutable records with value equality hold a checkout request's package, capacity and
 * contact fields, and the reply's order id and URL.
 */
namespace BelbeTro.Web.Client;

public sealed record CreateStripeCheckoutRequest(
    long SalePackageId,
    int StudentCapacity,
    string SchoolName,
    string ContactName,
    string Email,
    string Phone);

public sealed record CreateStripeCheckoutResponse(Guid OrderId, string CheckoutUrl);
