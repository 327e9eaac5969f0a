using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Communication.Infrastructure;

public sealed partial class CommunicationRepository : DapperRepository, ICommunicationRepository
{
    private sealed partial record BroadcastHeader
    {
        /// <summary>
        /// Dapper fills these init properties by column name, so a column the query leaves out
        /// stays at its default.
        /// </summary>
        public long? SourceRecordId { get; init; }

        public long? RecipientGroupId { get; init; }

        public string? RecipientGroupName { get; init; }

        public string Status { get; init; }

        public string? ReworkComments { get; init; }

        public DateTime CreatedAt { get; init; }

        public DateTime UpdatedAt { get; init; }

        public DateTime? SubmittedAt { get; init; }

        public string? CreatedBy { get; init; }

        public string? ReviewedBy { get; init; }

        public DateTime? ReviewedAt { get; init; }

        public byte[] RowVersion { get; init; }
    }

    /// <summary>
    /// Dapper builds this through its positional constructor, so the query must return columns
    /// matching these parameter names and types, or mapping fails.
    /// </summary>
    private sealed record ProviderConfigurationRow(
        string Channel,
        bool IsEnabled,
        string? ProviderName,
        string? Endpoint,
        string? SenderIdentity,
        string? CredentialReference);

    /// <summary>
    /// The same constructor-binding rule applies here.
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
