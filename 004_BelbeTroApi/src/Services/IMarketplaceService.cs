/*
 * Declares the marketplace operations: browsing the catalog, quoting, starting a checkout,
 * checking purchase status, fetching downloads, recording license fulfillment or expiry for an
 * order, editing pricing, and opening shared installer and cloud pack files. Every method is
 * asynchronous and takes a cancellation token. An order's Guid ties together status lookups,
 * fulfillment recording and license expiry.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using BelbeTro.Licensing.Contracts;

namespace BelbeTro.Api.Services
{
    public interface IMarketplaceService
    {
        Task<MarketplaceCatalogResponse> GetCatalogAsync(CancellationToken cancellationToken);

        Task<MarketplaceQuoteResponse> QuoteAsync(
            MarketplaceQuoteRequest request,
            CancellationToken cancellationToken);

        Task<CreateStripeCheckoutResponse> CreateCheckoutAsync(
            CreateMarketplaceCheckoutRequest request,
            CancellationToken cancellationToken);

        /// <summary>
        /// The nullable result lets an implementation report no status for the given order id and
        /// email pair.
        /// </summary>
        Task<MarketplacePurchaseStatusResponse?> GetPurchaseStatusAsync(
            Guid orderId,
            string email,
            CancellationToken cancellationToken);

        /// <summary>
        /// A null result means the token resolved to no download. Otherwise the tuple carries the
        /// bytes with the file name and content type to send with them.
        /// </summary>
        Task<(byte[] Content, string FileName, string ContentType)?> GetDownloadAsync(
            string downloadToken,
            CancellationToken cancellationToken);

        /// <summary>
        /// Records the issued license and its assignment id against the order id.
        /// </summary>
        Task RecordFulfillmentAsync(Guid orderId, long assignmentId, IssuedLicenseResponse license, CancellationToken cancellationToken);

        Task ExpireLicenseForOrderAsync(Guid orderId, string reason, CancellationToken cancellationToken);

        Task<MarketplacePricingWorkspaceResponse> GetPricingWorkspaceAsync(CancellationToken cancellationToken);

        Task SavePricingAsync(UpdateMarketplacePricingRequest request, CancellationToken cancellationToken);
        
        Task<MarketplaceSharedInstallerInfo> GetSharedInstallerInfoAsync(CancellationToken cancellationToken);
        /// <summary>
        /// A null result means nothing to open; otherwise the tuple pairs a stream with the file
        /// name, content type and length to send with it, unlike GetDownloadAsync, which returns
        /// the whole file as bytes.
        /// </summary>
        Task<(System.IO.Stream Stream, string FileName, string ContentType, long Length)?> OpenSharedInstallerAsync(CancellationToken cancellationToken);

        Task<MarketplaceSharedInstallerInfo> GetSharedCloudPackInfoAsync(CancellationToken cancellationToken);
        Task<(System.IO.Stream Stream, string FileName, string ContentType, long Length)?> OpenSharedCloudPackAsync(CancellationToken cancellationToken);
    }
}
