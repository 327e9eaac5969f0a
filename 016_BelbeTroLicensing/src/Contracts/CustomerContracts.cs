/*
 * Request and response shapes for the customer side of licensing: saving a school customer,
 * listing customers, assigning a sale package to a customer, and the combined lists read by the
 * assignment and licence-issuance screens.
 */
namespace BelbeTro.Licensing.Contracts;

/// <summary>
/// All text fields here are non-nullable, while the response makes most of them nullable. The logo
/// arrives as Base64 text with its content type, and the response reports only HasLogo.
/// </summary>
public sealed record SaveSaleCustomerRequest(
    long? CustomerId,
    string CustomerCode,
    string SchoolName,
    string SchoolAddress,
    string ContactName,
    string ContactEmail,
    string ContactPhone,
    string OtherInfo,
    string LogoBase64,
    string LogoContentType);

public sealed record SaleCustomerResponse(
    long CustomerId,
    string CustomerCode,
    string SchoolName,
    string? SchoolAddress,
    string? ContactName,
    string? ContactEmail,
    string? ContactPhone,
    string? OtherInfo,
    bool HasLogo,
    bool IsActive);

public sealed record CustomerDirectoryResponse(
    IReadOnlyCollection<SaleCustomerResponse> Customers);

public sealed record AssignPackageRequest(long CustomerId, long SalePackageId);

/// <summary>
/// RootUsername is always a string, and RootUserProvisioned separately records whether that root
/// user was set up.
/// </summary>
public sealed record PackageAssignmentResponse(long AssignmentId, long CustomerId, string CustomerCode, string SchoolName, long SalePackageId, string PackageCode, string PackageName, string RootUsername, bool RootUserProvisioned, DateTime AssignedAt);

public sealed record AssignmentWorkspaceResponse(
    IReadOnlyCollection<SaleCustomerResponse> Customers,
    IReadOnlyCollection<SalePackageResponse> Packages,
    IReadOnlyCollection<PackageAssignmentResponse> Assignments);

public sealed record LicenseIssuanceWorkspaceResponse(
    IReadOnlyCollection<PackageAssignmentResponse> Assignments);
