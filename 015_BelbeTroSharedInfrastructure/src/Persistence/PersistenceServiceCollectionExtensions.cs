using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace BelbeTro.Shared.Infrastructure.Persistence;

public static class PersistenceServiceCollectionExtensions
{
    /// <summary>
    /// Registers the one SqlServerConnectionFactory (ConnectionStrings:BelbeTro of the given
    /// configuration) under IBelbeTroDbConnectionFactory and IDbConnectionFactory, and
    /// AcademicsConnectionFactory over it. Registrations already present are kept, so calling this
    /// twice does no harm. Nothing connects until a connection is asked for.
    /// </summary>
    public static IServiceCollection AddBelbeTroPersistence(this IServiceCollection services, IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        services.TryAddSingleton(_ => new SqlServerConnectionFactory(configuration));
        services.TryAddSingleton<IBelbeTroDbConnectionFactory>(sp => sp.GetRequiredService<SqlServerConnectionFactory>());
        services.TryAddSingleton<IDbConnectionFactory>(sp => sp.GetRequiredService<SqlServerConnectionFactory>());
        services.TryAddSingleton<AcademicsConnectionFactory>();
        return services;
    }
}
