using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace BelbeTro.Shared.Infrastructure.Persistence;

public static class PersistenceServiceCollectionExtensions
{
    /// <summary>
    /// Registers the one SqlServerConnectionFactory (ConnectionStrings:BelbeTro of the given
    /// configuration) under IBelbeTroDbConnectionFactory. A registration already present is kept, so
    /// calling this twice does no harm. Nothing connects until a connection is asked for.
    /// </summary>
    public static IServiceCollection AddBelbeTroPersistence(this IServiceCollection services, IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        services.TryAddSingleton<IBelbeTroDbConnectionFactory>(_ => new SqlServerConnectionFactory(configuration));
        return services;
    }
}
