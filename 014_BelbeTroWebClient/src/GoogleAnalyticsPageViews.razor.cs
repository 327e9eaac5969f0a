/*
 * Reports a page view to a browser analytics function through JS interop on each navigation after
 * the first. It subscribes to LocationChanged when it initializes and unsubscribes in Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.JSInterop;

namespace BelbeTro.Web.Client;

public class GoogleAnalyticsPageViews : ComponentBase, IDisposable
{
    private bool skipInitialPageView = true;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    protected override void OnInitialized()
    {
        Navigation.LocationChanged += OnLocationChanged;
    }

    private async void OnLocationChanged(object? sender, LocationChangedEventArgs args)
    {
        // The first location change this instance sees is dropped, and every later one is
        // reported.
        if (skipInitialPageView)
        {
            skipInitialPageView = false;
            return;
        }

        // The handler is async void, so these catches keep disconnect and script errors from
        // escaping, and both are ignored.
        try
        {
            // The location is made absolute so both the full URL and the path with its query can
            // be sent.
            var uri = Navigation.ToAbsoluteUri(args.Location);
            await JS.InvokeVoidAsync("belbeTroAnalytics.pageView", uri.ToString(), uri.PathAndQuery);
        }
        catch (JSDisconnectedException)
        {
        }
        catch (JSException)
        {
        }
    }

    public void Dispose()
    {
        Navigation.LocationChanged -= OnLocationChanged;
    }
}
