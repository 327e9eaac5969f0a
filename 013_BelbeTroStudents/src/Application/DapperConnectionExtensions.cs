/*
 * Four extension methods run Dapper commands with a cancellation token. Each one packs sql, param,
 * transaction and cancellationToken into a CommandDefinition and calls the matching SqlMapper
 * method, leaving command timeout and command type at their defaults. Calls that name
 * cancellationToken resolve to these methods.
 */
using System.Data;
using Dapper;

namespace BelbeTro.Students.Application;

/// <summary>
/// Dapper's string overloads take no cancellation token; these forms pass it through a
/// CommandDefinition, for commands run on a connection the repository opened itself.
/// </summary>
internal static class DapperConnectionExtensions
{
    /// <summary>
    /// Returns the affected-row count that Dapper reports.
    /// </summary>
    public static Task<int> ExecuteAsync(this IDbConnection connection, string sql, object? param = null, IDbTransaction? transaction = null, CancellationToken cancellationToken = default)
        => SqlMapper.ExecuteAsync(connection, new CommandDefinition(sql, param, transaction, cancellationToken: cancellationToken));

    /// <summary>
    /// Returns the first column of the first row, or default when no row comes back.
    /// </summary>
    public static Task<T?> ExecuteScalarAsync<T>(this IDbConnection connection, string sql, object? param = null, IDbTransaction? transaction = null, CancellationToken cancellationToken = default)
        => SqlMapper.ExecuteScalarAsync<T>(connection, new CommandDefinition(sql, param, transaction, cancellationToken: cancellationToken));

    /// <summary>
    /// Dapper throws when the query returns no row or more than one row.
    /// </summary>
    public static Task<T> QuerySingleAsync<T>(this IDbConnection connection, string sql, object? param = null, IDbTransaction? transaction = null, CancellationToken cancellationToken = default)
        => SqlMapper.QuerySingleAsync<T>(connection, new CommandDefinition(sql, param, transaction, cancellationToken: cancellationToken));

    /// <summary>
    /// Returns default for zero rows. More than one row still makes Dapper throw.
    /// </summary>
    public static Task<T?> QuerySingleOrDefaultAsync<T>(this IDbConnection connection, string sql, object? param = null, IDbTransaction? transaction = null, CancellationToken cancellationToken = default)
        => SqlMapper.QuerySingleOrDefaultAsync<T>(connection, new CommandDefinition(sql, param, transaction, cancellationToken: cancellationToken));
}
