using BelbeTro.Licensing.Contracts;

namespace BelbeTro.Licensing.Application;

/// <summary>
/// Sale packages, customers, assignments, signed licence issuance and the installation's own
/// licence state. The licence gate asks GetLicenseStateAsync, ResolveApiComponentAsync and
/// IsComponentActiveAsync; a component counts as active only through a stored activation whose
/// signed key verifies.
/// </summary>
public interface ILicensingService
{
    Task<PackageCatalogResponse> GetPackageCatalogAsync(CancellationToken cancellationToken);
    /// <summary>Null when no package has that id.</summary>
    Task<SalePackageDetailResponse?> GetPackageAsync(long salePackageId, CancellationToken cancellationToken);
    Task<PackageValidationResponse> ValidatePackageAsync(IReadOnlyCollection<string> componentKeys, CancellationToken cancellationToken);
    Task<long> SavePackageAsync(SaveSalePackageRequest request, CancellationToken cancellationToken);
    Task DeletePackageAsync(long salePackageId, CancellationToken cancellationToken);
    Task<CustomerDirectoryResponse> GetCustomerDirectoryAsync(CancellationToken cancellationToken);
    Task<long> SaveCustomerAsync(SaveSaleCustomerRequest request, CancellationToken cancellationToken);
    Task DeleteCustomerAsync(long customerId, CancellationToken cancellationToken);
    Task<AssignmentWorkspaceResponse> GetAssignmentWorkspaceAsync(CancellationToken cancellationToken);
    Task<PackageAssignmentResponse> AssignPackageAsync(AssignPackageRequest request, CancellationToken cancellationToken);
    Task MarkAssignmentRootUserProvisionedAsync(long assignmentId, string rootUsername, CancellationToken cancellationToken);
    Task DeleteAssignmentAsync(long assignmentId, CancellationToken cancellationToken);
    Task<LicenseIssuanceWorkspaceResponse> GetLicenseIssuanceWorkspaceAsync(CancellationToken cancellationToken);
    Task<IssuedLicenseResponse> IssueLicenseAsync(IssueLicenseRequest request, CancellationToken cancellationToken);
    /// <summary>Issues a licence for a paid marketplace order; it runs from now with no end date.</summary>
    Task<IssuedLicenseResponse> IssueLicenseForFulfillmentAsync(long assignmentId, CancellationToken cancellationToken);
    Task<IssuedLicenseResponse> IssueLicenseForFulfillmentAsync(long assignmentId, DateTime? validUntil, CancellationToken cancellationToken);
    Task<InstallationBootstrapResponse> BootstrapInstallationAsync(InstallationBootstrapRequest request, CancellationToken cancellationToken);
    Task<LicenseActivationResponse> ActivateComponentAsync(ActivateComponentRequest request, CancellationToken cancellationToken);
    Task<LicenseStateResponse> GetLicenseStateAsync(CancellationToken cancellationToken);
    Task SetEnforcementAsync(bool enabled, CancellationToken cancellationToken);
    /// <summary>The component key that licenses an API path, or null for a path no component covers.</summary>
    Task<string?> ResolveApiComponentAsync(string requestPath, CancellationToken cancellationToken);
    Task<bool> IsComponentActiveAsync(string componentKey, CancellationToken cancellationToken);
    /// <summary>Null when this installation holds no licence.</summary>
    Task<LicensedBranding?> GetLicensedBrandingAsync(CancellationToken cancellationToken);
}
