using System.Data.Common;
using Dapper;

namespace BelbeTro.Shared.Infrastructure.Persistence;

/// <summary>
/// Base of the Dapper repositories. OpenConnectionAsync hands the caller an open connection to
/// dispose; the query helpers each open their own connection for one command and close it again.
/// </summary>
public abstract class DapperRepository
{
    private readonly IBelbeTroDbConnectionFactory connectionFactory;

    protected DapperRepository(IBelbeTroDbConnectionFactory connectionFactory)
    {
        ArgumentNullException.ThrowIfNull(connectionFactory);
        this.connectionFactory = connectionFactory;
    }

    /// <summary>
    /// The caller owns the returned connection and must dispose it. The helpers below never share
    /// it.
    /// </summary>
    protected Task<DbConnection> OpenConnectionAsync(CancellationToken cancellationToken)
        => connectionFactory.CreateOpenConnectionAsync(cancellationToken);

    protected async Task<IReadOnlyList<T>> QueryAsync<T>(string sql, object? param = null, CancellationToken cancellationToken = default)
    {
        // Each helper opens and disposes its own connection, so two helper calls never run on one
        // connection or in one transaction.
        await using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var rows = await connection.QueryAsync<T>(new CommandDefinition(sql, param, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // AsList hands back Dapper's buffered list without copying it when it is already a List.
        return rows.AsList();
    }

    protected async Task<T?> QuerySingleOrDefaultAsync<T>(string sql, object? param = null, CancellationToken cancellationToken = default)
    {
        await using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // Dapper throws when more than one row comes back; zero rows give default(T).
        return await connection.QuerySingleOrDefaultAsync<T>(new CommandDefinition(sql, param, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    protected async Task<int> ExecuteAsync(string sql, object? param = null, CancellationToken cancellationToken = default)
    {
        await using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // Returns the affected row count that Dapper reports.
        return await connection.ExecuteAsync(new CommandDefinition(sql, param, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }
}
