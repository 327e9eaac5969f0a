/*
 * Shows a status page at /implement or sends a signed-in user on to their implementation track.
 * The render branches on sign-in, route access, the loading flag and the resolved track key, in
 * that order. After the first render, OnAfterRenderAsync runs once: it initializes the API client,
 * then redirects to an active tour's picker or to the user's track. When it stays on the page, it
 * clears loading and re-renders so the matching message shows.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Threading.Tasks;
namespace BelbeTro.Web.Client.Pages;

[Route("/implement")]
public class ImplementerHub : ComponentBase
{
    /// <summary>
    /// Added to main and carried by every element in the markup strings below, so the scoped style
    /// rules match them.
    /// </summary>
    private const string CssScope = "b-dz6gddgp5o";

    [Inject] private TrialImplementerTourState Tour { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }
    [Inject] private BelbeTroApiClient ApiClient { get; set; }

    /// <summary>
    /// Guards the setup in OnAfterRenderAsync so it runs at most once per component instance.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// Starts true, so a signed-in user with access sees "Opening your track…" while setup runs; it
    /// stays true when the user is redirected.
    /// </summary>
    private bool loading = true;
    private string trackKey;

    /// <summary>
    /// Evaluated on each read; with no session, null roles and permissions are passed in.
    /// </summary>
    private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/implement", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Step By Step User Guide")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");
        builder.OpenElement(4, "main");
        builder.AddAttribute(5, "class", "impl-shell");
        builder.AddAttribute(6, CssScope);

        // The first render happens before InitializeAsync, so this sign-in message can show until
        // the closing StateHasChanged.
        if (!ApiClient.IsAuthenticated)
        {
            builder.AddMarkupContent(7, "<header class=\"impl-head\" b-dz6gddgp5o><div b-dz6gddgp5o><span b-dz6gddgp5o>Go-live guide</span>\n                <h1 b-dz6gddgp5o>Step By Step User Guide</h1>\n                <p b-dz6gddgp5o>Sign in to open the track for your job.</p></div></header>\n        ");
            builder.AddMarkupContent(8, "<section class=\"impl-state\" b-dz6gddgp5o>Sign in to open your implementation track.</section>");
        }
        else if (!HasAccess)
        {
            builder.AddMarkupContent(9, "<header class=\"impl-head\" b-dz6gddgp5o><div b-dz6gddgp5o><span b-dz6gddgp5o>Go-live guide</span>\n                <h1 b-dz6gddgp5o>Step By Step User Guide</h1></div></header>\n        ");
            builder.AddMarkupContent(10, "<section class=\"impl-state\" b-dz6gddgp5o>This guide is available for the school’s operational demo roles, including Student and Parent.</section>");
        }
        else if (loading)
        {
            builder.AddMarkupContent(11, "<section class=\"impl-state\" b-dz6gddgp5o>Opening your track…</section>");
        }
        else if (string.IsNullOrWhiteSpace(trackKey))
        {
            builder.AddMarkupContent(12, "<section class=\"impl-state\" b-dz6gddgp5o>No implementation track is assigned to your login role.</section>");
        }

        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender || initialized) return;
        initialized = true;
        await ApiClient.InitializeAsync();

        if (ApiClient.IsAuthenticated && HasAccess)
        {
            if (Tour.IsActive)
            {
                // An active tour takes precedence over any track lookup; replace swaps out the
                // /implement history entry.
                Navigation.NavigateTo(Tour.PickerRoute, replace: true);
                return;
            }
            string? suggested = null;
            try
            {
                var resp = await ApiClient.GetImplementerHubAsync();
                suggested = resp?.SuggestedTrackKey;
            }
            catch (Exception)
            {
                // A network or server failure leaves suggested null, so the role-based fallback applies.
            }
            // The server's suggestion wins. The role-based fallback applies only when the request
            // fails or the response or its key is null, so a blank key from the server shows the
            // "no track" message.
            trackKey = suggested ?? ImplementerTrackCatalog.SuggestTrackKey(ApiClient.Session?.Roles);
            if (!string.IsNullOrWhiteSpace(trackKey))
            {
                // For example, the key "x" leads to /implement/x.
                Navigation.NavigateTo("/implement/" + trackKey, replace: true);
                return;
            }
        }

        // Reached when the user is not signed in, lacks access, or has a blank track key; the
        // re-render then shows the matching message.
        loading = false;
        StateHasChanged();
    }
}
