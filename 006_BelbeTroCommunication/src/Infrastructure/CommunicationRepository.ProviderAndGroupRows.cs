/*
 * Declares two private row records inside the repository class, one holding per-channel provider
 * settings and one holding recipient group header data.
 */
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Communication.Infrastructure;

public sealed partial class CommunicationRepository : DapperRepository, ICommunicationRepository
{
    /// <summary>
    /// Every provider field is nullable, so a channel row can carry only its enabled flag.
    /// </summary>
    private sealed record ProviderConfigurationRow(
        string Channel,
        bool IsEnabled,
        string? ProviderName,
        string? Endpoint,
        string? SenderIdentity,
        string? CredentialReference);

    /// <summary>
    /// Campus, grade and section each come as a nullable id and name pair, so a group need not be
    /// tied to any of them.
    /// </summary>
    private sealed record RecipientGroupHeader(
        long RecipientGroupId,
        string GroupName,
        string? Purpose,
        long? CampusId,
        string? CampusName,
        long? GradeLevelId,
        string? GradeName,
        long? SectionId,
        string? SectionName,
        bool IsActive,
        DateTime CreatedAt,
        DateTime UpdatedAt);
}
