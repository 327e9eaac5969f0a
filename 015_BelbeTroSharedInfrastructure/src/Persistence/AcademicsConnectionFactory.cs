using System.Data.Common;

namespace BelbeTro.Shared.Infrastructure.Persistence;

/// <summary>
/// The connection factory under the name the academics repositories use. It opens every
/// connection through the program's IBelbeTroDbConnectionFactory, so both reach the same database.
/// </summary>
public sealed class AcademicsConnectionFactory(IBelbeTroDbConnectionFactory connectionFactory) : IBelbeTroDbConnectionFactory
{
    public Task<DbConnection> CreateOpenConnectionAsync(CancellationToken cancellationToken)
        => connectionFactory.CreateOpenConnectionAsync(cancellationToken);
}
