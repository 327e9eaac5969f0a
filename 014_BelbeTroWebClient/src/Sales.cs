namespace BelbeTro.Web.Client;

/// <summary>
/// Positional parameters become the JSON property names, so renaming one changes what is sent to or
/// read from the server.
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

public sealed record CustomerDirectoryResponse(
    IReadOnlyCollection<SaleCustomerResponse> Customers);

public sealed record SalePackageResponse(
    long SalePackageId,
    string PackageCode,
    string PackageName,
    string Description,
    string Status,
    int ComponentCount,
    DateTime UpdatedAt);

/// <summary>
/// Carries the full component key list, while SalePackageResponse carries only ComponentCount.
/// </summary>
public sealed record SalePackageDetailResponse(
    long SalePackageId,
    string PackageCode,
    string PackageName,
    string Description,
    string Status,
    IReadOnlyCollection<string> ComponentKeys);

public sealed record SaveSalePackageRequest(
    long? SalePackageId,
    string PackageCode,
    string PackageName,
    string Description,
    IReadOnlyCollection<string> ComponentKeys);
