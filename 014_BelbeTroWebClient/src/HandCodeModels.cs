using System;
using System.Collections.Generic;

namespace BelbeTro.Web.Client
{
    /// <summary>
    /// Record equality compares the Prices collection by reference, so two requests holding equal
    /// items still compare unequal.
    /// </summary>
    public sealed record UpdateMarketplacePricingRequest(IReadOnlyCollection<MarketplacePriceUpdateItem> Prices);

    /// <summary>
    /// The Utc suffix is only a name; DateTime itself does not enforce its Kind.
    /// </summary>
    public sealed record MarketplaceSharedInstallerInfo(bool Available, string? Version, string? FileName, long? SizeBytes, System.DateTime? ModifiedAtUtc, string? DownloadUrl, string? Instructions);

    public sealed record PackageValidationRemark(string? ComponentKey, string? ComponentName, string? RequiredComponentKey, string? RequiredComponentName, string? Remarks);

    public sealed record PackageValidationResponse(bool IsValid, IReadOnlyCollection<PackageValidationRemark> Remarks);

    public sealed record AssignPackageRequest(long CustomerId, long SalePackageId);

    public sealed record PackageAssignmentResponse(long AssignmentId, long CustomerId, string CustomerCode, string SchoolName, long SalePackageId, string PackageCode, string PackageName, string RootUsername, bool RootUserProvisioned, System.DateTime AssignedAt);

}
