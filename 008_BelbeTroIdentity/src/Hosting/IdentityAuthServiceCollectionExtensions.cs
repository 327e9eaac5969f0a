/*
 * Registers identity services in one of two shapes. AddBelbeTroIdentityAuth either resolves
 * IIdentityAuthClient to the in-process IdentityService or to a typed HttpClient that forwards to
 * a separate identity host. AddBelbeTroIdentityIssuer always wires the in-process service together
 * with persistence. The interface registrations forward to the scoped IdentityService, so within
 * one scope they share a single instance.
 */
using BelbeTro.Identity.Application;
using BelbeTro.Identity.Contracts;
using BelbeTro.Identity.Infrastructure;
using BelbeTro.Shared.Infrastructure.Persistence;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace BelbeTro.Identity.Hosting;

public static class IdentityAuthServiceCollectionExtensions
{
    public const string HostAuthInApiConfigKey = "Identity:HostAuthInApi";
    public const string BaseAddressConfigKey = "Identity:BaseAddress";
    public const string HttpClientName = "BelbeTro.IdentityHost";

    public static IServiceCollection AddBelbeTroIdentityAuth(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        services.Configure<JwtOptions>(configuration.GetSection("Jwt"));
        services.AddScoped<IIdentityRepository, IdentityRepository>();
        services.AddScoped<IdentityService>();
        services.AddScoped<IIdentityService>(sp => sp.GetRequiredService<IdentityService>());

        // The default of true means a missing key keeps auth in-process; only an explicit false
        // switches to the remote host.
        if (configuration.GetValue(HostAuthInApiConfigKey, true))
        {
            services.AddScoped<IIdentityAuthClient>(sp => sp.GetRequiredService<IdentityService>());
            return services;
        }

        var baseAddress = configuration[BaseAddressConfigKey] ?? "http://localhost:5320/";
        if (!baseAddress.EndsWith('/'))
        {
            baseAddress += "/";
        }

        services.AddHttpClient<IIdentityAuthClient, HttpIdentityAuthClient>(client =>
        {
            client.BaseAddress = new Uri(baseAddress);
            // Requests still unanswered after 30 seconds are cancelled by HttpClient.
            client.Timeout = TimeSpan.FromSeconds(30);
        });

        return services;
    }

    /// <summary>
    /// Identity host: auth + repositories with DB access.
    /// </summary>
    public static IServiceCollection AddBelbeTroIdentityIssuer(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // Unlike the auth registration, this adds persistence and never takes the HTTP branch.
        services.AddBelbeTroPersistence(configuration);
        services.Configure<JwtOptions>(configuration.GetSection("Jwt"));
        services.AddScoped<IIdentityRepository, IdentityRepository>();
        services.AddScoped<IdentityService>();
        services.AddScoped<IIdentityAuthClient>(sp => sp.GetRequiredService<IdentityService>());
        services.AddScoped<IIdentityService>(sp => sp.GetRequiredService<IdentityService>());

        return services;
    }
}
