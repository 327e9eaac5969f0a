using System;
using System.Collections.Generic;

namespace BelbeTro.Web.Client
{
    /// <summary>
    /// Represents a successful license activation.
    /// </summary>
    public sealed record LicenseActivationResponse(
        string ComponentKey,
        string ComponentName,
        string SchoolName,
        string Status,
        DateTime ActivatedAt);

    /// <summary>
    /// Represents one active license activation.
    /// </summary>
    public sealed record ActiveComponentResponse(
        string ComponentKey,
        string ComponentName,
        string Status,
        DateTime ActivatedAt);

    /// <summary>
    /// Represents a protected route group supplied by an active component.
    /// </summary>
    public sealed record LicensedRouteResponse(
        string ComponentKey,
        string RoutePrefix,
        bool IsActive);

    /// <summary>
    /// Represents the current license state used by client navigation and page guards.
    /// </summary>
    public sealed record LicenseStateResponse(
        bool EnforcementEnabled,
        string SchoolName,
        string SchoolAddress,
        bool HasLicensedLogo,
        IReadOnlyCollection<string> ActiveComponentKeys,
        IReadOnlyCollection<ActiveComponentResponse> Activations,
        IReadOnlyCollection<LicensedRouteResponse> Routes);

    /// <summary>
    /// Represents an enforcement preference change.
    /// </summary>
    public sealed record SetLicenseEnforcementRequest(bool Enabled);
}
