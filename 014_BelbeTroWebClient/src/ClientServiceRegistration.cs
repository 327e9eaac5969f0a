/*
 * Registers the client's runtime configuration, loading state, a single HttpClient, the auth
 * store, the API clients and the workspace and tour state objects, all as singletons. Every
 * consumer resolved from the same provider therefore shares one instance of each.
 */
using BelbeTro.Web.Client.Api;
using BelbeTro.Web.Client.Components.Navigation;
using Microsoft.Extensions.DependencyInjection;

namespace BelbeTro.Web.Client;

/// <summary>
/// The client's services as Program.cs registers them. The HttpClient sends relative "api/v1/..."
/// paths to ApiBaseUrl through LoadingHttpMessageHandler; primaryHandler replaces the browser's
/// handler underneath it.
/// </summary>
public static class ClientServiceRegistration
{
    public static IServiceCollection AddBelbeTroClient(this IServiceCollection services, RuntimeConfiguration configuration, HttpMessageHandler? primaryHandler = null)
    {
        services.AddSingleton(configuration);
        services.AddSingleton<LoadingState>();
        // The factory runs once per provider. It wraps primaryHandler, or a new HttpClientHandler
        // when none is given, inside a LoadingHttpMessageHandler that is fed the same LoadingState
        // singleton registered above.
        services.AddSingleton(provider => new HttpClient(new LoadingHttpMessageHandler(provider.GetRequiredService<LoadingState>())
        {
            InnerHandler = primaryHandler ?? new HttpClientHandler()
        })
        {
            // new Uri throws UriFormatException if ApiBaseUrl is not a valid absolute URI. This
            // happens when HttpClient is first resolved, not when the services are registered.
            BaseAddress = new Uri(configuration.ApiBaseUrl)
        });
        services.AddSingleton<AuthStore>();
        services.AddSingleton<BelbeTroApiClient>();
        services.AddSingleton<TrialImplementerTourState>();
        services.AddSingleton<ImplementerCoachState>();
        services.AddSingleton<TrialJourneyReturnState>();
        services.AddSingleton<VoiceCommandSession>();
        services.AddSingleton<WorkspaceDocumentState>();
        services.AddSingleton<WorkspaceTabState>();
        services.AddSingleton<AcademicsApiClient>();
        services.AddSingleton<AttendanceApiClient>();
        services.AddSingleton<DirectoryApiClient>();
        services.AddSingleton<EngagementApiClient>();
        services.AddSingleton<FinanceApiClient>();
        services.AddSingleton<InventoryApiClient>();
        services.AddSingleton<ReportingApiClient>();
        services.AddSingleton<StudentsApiClient>();
        // Returns the same collection so calls can be chained.
        return services;
    }
}
