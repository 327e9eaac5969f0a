/*
 * Records for reading and saving a channel's broadcast provider settings.
 */
namespace BelbeTro.Communication.Contracts;

public sealed record BroadcastProviderConfigurationResponse(
    string Channel,
    bool IsEnabled,
    string? ProviderName,
    string? Endpoint,
    string? SenderIdentity,
    string? CredentialReference,
    bool IsConfigured);

/// <summary>
/// Mirrors the response fields except Channel and IsConfigured, which the request does not carry.
/// </summary>
public sealed record SaveBroadcastProviderConfigurationRequest(
    bool IsEnabled,
    string? ProviderName,
    string? Endpoint,
    string? SenderIdentity,
    string? CredentialReference);
