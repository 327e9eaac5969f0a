using System.Data.Common;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;

namespace BelbeTro.Shared.Infrastructure.Persistence;

/// <summary>
/// The program's connection factory: opens a SqlConnection with ConnectionStrings:BelbeTro. The
/// setting is read when the first connection is asked for, so the program starts without it.
/// </summary>
public sealed class SqlServerConnectionFactory(IConfiguration configuration) : IBelbeTroDbConnectionFactory
{
    public const string ConnectionStringName = "BelbeTro";

    public async Task<DbConnection> CreateOpenConnectionAsync(CancellationToken cancellationToken)
    {
        var connectionString = configuration.GetConnectionString(ConnectionStringName);
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            throw new InvalidOperationException($"Connection string '{ConnectionStringName}' is not configured.");
        }

        var connection = new SqlConnection(connectionString);
        try
        {
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
            return connection;
        }
        catch
        {
            await connection.DisposeAsync().ConfigureAwait(false);
            throw;
        }
    }
}
