namespace BelbeTro.Web.Client;

/// <summary>
/// Parameter names bind to JSON members, so renaming one leaves that collection null.
/// </summary>
public sealed record AssignmentWorkspaceResponse(
    IReadOnlyCollection<SaleCustomerResponse> Customers,
    IReadOnlyCollection<SalePackageResponse> Packages,
    IReadOnlyCollection<PackageAssignmentResponse> Assignments
);
