using System.Data.Common;
using System.Reflection;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Academics.Tests;

/// <summary>
/// A repository that records the call it receives and answers with a completed default result.
/// </summary>
public class RecordingRepository : DispatchProxy
{
    public List<(string Method, object?[] Args)> Calls { get; } = [];

    public static T Create<T>(out RecordingRepository recorder) where T : class
    {
        var proxy = Create<T, RecordingRepository>();
        recorder = (RecordingRepository)(object)proxy;
        return proxy;
    }

    protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
    {
        Calls.Add((targetMethod!.Name, args ?? []));
        var type = targetMethod.ReturnType;
        if (type == typeof(Task)) return Task.CompletedTask;
        var result = type.GetGenericArguments()[0];
        return typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(result)
            .Invoke(null, [result.IsValueType ? Activator.CreateInstance(result) : null]);
    }
}

/// <summary>
/// A connection factory for code that must fail before it reaches the database.
/// </summary>
public sealed class NoDatabase : IBelbeTroDbConnectionFactory
{
    public Task<DbConnection> CreateOpenConnectionAsync(CancellationToken cancellationToken)
        => throw new InvalidOperationException("The database was reached.");
}
