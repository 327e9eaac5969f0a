namespace BelbeTro.Web.Client;

/// <summary>
/// Carries only assignments, without the customer and package lists of AssignmentWorkspaceResponse.
/// </summary>
public sealed record LicenseIssuanceWorkspaceResponse(
    IReadOnlyCollection<PackageAssignmentResponse> Assignments
);
