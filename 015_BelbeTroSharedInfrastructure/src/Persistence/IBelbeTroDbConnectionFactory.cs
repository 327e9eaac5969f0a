using System.Data.Common;

namespace BelbeTro.Shared.Infrastructure.Persistence;

/// <summary>
/// Opens connections to the BelbeTro database. The returned connection is already open and is
/// owned by the caller, who disposes it.
/// </summary>
public interface IBelbeTroDbConnectionFactory
{
    Task<DbConnection> CreateOpenConnectionAsync(CancellationToken cancellationToken);
}
