namespace BelbeTro.Web.Client;

/// <summary>
/// Pairs one component license key with one installation for activation.
/// </summary>
public sealed record ActivateComponentRequest(string ComponentLicenseKey, string InstallationId);
