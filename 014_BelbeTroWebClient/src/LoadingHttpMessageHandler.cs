namespace BelbeTro.Web.Client;

/// <summary>
/// Reports each request to LoadingState while it runs, except requests marked with
/// BackgroundRequestKey (polling, journey and guide calls), which never show the indicator.
/// </summary>
public sealed class LoadingHttpMessageHandler(LoadingState loadingState) : DelegatingHandler
{
    public static readonly HttpRequestOptionsKey<bool> BackgroundRequestKey = new("BelbeTro.BackgroundRequest");

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        if (request.Options.TryGetValue(BackgroundRequestKey, out var background) && background)
        {
            return await base.SendAsync(request, cancellationToken);
        }

        loadingState.Begin();
        try
        {
            return await base.SendAsync(request, cancellationToken);
        }
        finally
        {
            loadingState.End();
        }
    }
}
