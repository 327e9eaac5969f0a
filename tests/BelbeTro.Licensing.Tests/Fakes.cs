/*
 * Test doubles shared by the licensing tests. FakeLicensing is an interface proxy whose members
 * are supplied as delegates keyed by method name. UnreachableDatabase stops any call at the first
 * connection attempt. NoPriceTableDatabase lets a connection open but answers every scalar query
 * with 0.
 */
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using BelbeTro.Licensing.Application;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Licensing.Tests;

/// <summary>
/// An ILicensingService answering only the members a test names; any other call fails the test.
/// </summary>
public class FakeLicensing : DispatchProxy
{
    /// <summary>
    /// Keyed by method name only, so all overloads of one name share a handler.
    /// </summary>
    private Dictionary<string, Func<object?[], object?>> _handlers = new();

    /// <summary>
    /// DispatchProxy builds a FakeLicensing instance that implements the interface. The cast back
    /// is needed to give that instance its handler map.
    /// </summary>
    public static ILicensingService Create(Dictionary<string, Func<object?[], object?>> handlers)
    {
        ILicensingService service = Create<ILicensingService, FakeLicensing>();
        ((FakeLicensing)(object)service)._handlers = handlers;
        return service;
    }

    /// <summary>
    /// Arguments are handed over as an array (empty when null) and the handler's return value
    /// becomes the call's result. An async member's handler must therefore return a Task of the
    /// exact result type.
    /// </summary>
    protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
        => _handlers.TryGetValue(targetMethod!.Name, out Func<object?[], object?>? handler)
            ? handler(args ?? [])
            : throw new NotSupportedException($"{targetMethod.Name} was not expected.");
}

/// <summary>
/// Thrown when a connection is requested. Tests use it to show a request got past validation.
/// </summary>
public sealed class DatabaseReached : Exception;

public sealed class UnreachableDatabase : IBelbeTroDbConnectionFactory
{
    public Task<DbConnection> CreateOpenConnectionAsync(CancellationToken cancellationToken) => throw new DatabaseReached();
}

/// <summary>
/// A database with no admin.MarketplaceModulePrice table: every scalar query answers 0.
/// </summary>
public sealed class NoPriceTableDatabase : IBelbeTroDbConnectionFactory
{
    public Task<DbConnection> CreateOpenConnectionAsync(CancellationToken cancellationToken) => Task.FromResult<DbConnection>(new ZeroConnection());

    /// <summary>
    /// Reports itself as already open and does nothing on open or close. Starting a transaction
    /// throws NotSupportedException.
    /// </summary>
    private sealed class ZeroConnection : DbConnection
    {
        [AllowNull] public override string ConnectionString { get; set; } = string.Empty;
        public override string Database => "none";
        public override string DataSource => "none";
        public override string ServerVersion => "0";
        public override ConnectionState State => ConnectionState.Open;
        public override void ChangeDatabase(string databaseName) { }
        public override void Close() { }
        public override void Open() { }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new NotSupportedException();
        protected override DbCommand CreateDbCommand() => new ZeroCommand();
    }

    /// <summary>
    /// Only ExecuteScalar gives an answer. Parameters, non-query execution, data readers and
    /// parameter creation all throw, so this fake serves only code paths that run parameterless
    /// scalar queries.
    /// </summary>
    private sealed class ZeroCommand : DbCommand
    {
        [AllowNull] public override string CommandText { get; set; } = string.Empty;
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection? DbConnection { get; set; }
        protected override DbParameterCollection DbParameterCollection => throw new NotSupportedException();
        protected override DbTransaction? DbTransaction { get; set; }
        public override void Cancel() { }
        public override int ExecuteNonQuery() => throw new NotSupportedException();
        /// <summary>
        /// A boxed int 0 is returned for any command text.
        /// </summary>
        public override object? ExecuteScalar() => 0;
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => throw new NotSupportedException();
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => throw new NotSupportedException();
    }
}
