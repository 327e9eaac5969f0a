/*
 * Renders a per-role guide page at /implement/{TrackKey}. It looks up the track definition in the
 * catalog, loads the signed-in user's progress hub from the API, and draws a header with percent
 * done, a progress bar and an ordered list of step links. Loading happens in two phases: the first
 * render shows a loading message, then OnAfterRenderAsync initializes the API client, fetches the
 * hub and re-renders. Later parameter changes refetch the hub only after that first pass has set
 * the initialized flag. When the tour state is active, a fully completed track is recorded on that
 * shared state, and the finish button returns to the tour's picker route.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using System.Linq;

namespace BelbeTro.Web.Client.Pages;

/// <summary>
/// Takes a screenshot key and alt text as parameters, but its render tree is empty, so it adds no
/// markup.
/// </summary>
public class ImplementerStepThumb : ComponentBase
{
    [Parameter]
    public string? ScreenshotKey { get; set; }

    [Parameter]
    public string? Alt { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
    }
}

/// <summary>
/// Role-based implementer progress. Steps run in order; mark one done, then continue to the next.
/// </summary>
[Route("/implement/{TrackKey}")]
public class ImplementerTrack : ComponentBase
{
    /// <summary>
    /// Bound from the route segment; OnParametersSetAsync and OnAfterRenderAsync resolve it to a
    /// catalog track each time they run.
    /// </summary>
    [Parameter]
    public string TrackKey { get; set; } = string.Empty;
    [Inject]
    private TrialImplementerTourState Tour { get; set; } = default!;

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private BelbeTroApiClient ApiClient { get; set; } = default!;
    /// <summary>
    /// Starts true so the first render shows the loading message; only OnAfterRenderAsync clears
    /// it, even when the user is signed out or lacks access.
    /// </summary>
    private bool loading = true;
    /// <summary>
    /// Set once by the first after-render pass. Until then OnParametersSetAsync skips the hub
    /// fetch, so InitializeAsync always runs before any hub request.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// Progress for all tracks from the server; stays null when the user is signed out or lacks
    /// access, and every percent and count then renders as 0.
    /// </summary>
    private ImplementerHubResponse? hub;
    /// <summary>
    /// Null when the catalog has no track for TrackKey, which selects the "Track not found"
    /// message.
    /// </summary>
    private ImplementerTrackDefinition? track;

    /// <summary>
    /// Checks the session's roles and permissions against the /implement hub route, not this
    /// particular track; a missing session passes nulls through.
    /// </summary>
    private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/implement", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);

    /// <summary>School identity was saved at school creation, so the school profile step is left out of the track.</summary>
    private bool OmitSchoolIdentityStep => Tour.IsActive || ApiClient.IsTrialSession
        || !string.IsNullOrWhiteSpace(ApiClient.Session?.SchoolName);

    /// <summary>
    /// An active tour or the SuperAdmin/Admin roles can view any track. Other users need this track
    /// to match the hub's suggested key, or the catalog's suggestion from their roles when the hub
    /// or its key is null, or they must hold one of the track's SuggestRoles.
    /// </summary>
    private bool CanViewThisTrack => track is not null
        && (Tour.IsActive
            || RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, "SuperAdmin", "Admin")
            || track.TrackKey.Equals(hub?.SuggestedTrackKey ?? ImplementerTrackCatalog.SuggestTrackKey(ApiClient.Session?.Roles), StringComparison.OrdinalIgnoreCase)
            || track.SuggestRoles.Any(role => RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, role)));

    /// <summary>
    /// The checks run in order, so an unknown track key shows the loading text first and shows
    /// "Track not found" only after initialization.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The title falls back to generic text while the track is null.
        __builder.OpenComponent<PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, track?.Title ?? "Step By Step User Guide")));
        __builder.CloseComponent();
        __builder.AddMarkupContent(3, "\n\n");

        __builder.OpenElement(4, "main");
        __builder.AddAttribute(5, "class", "impl-shell");
        if (!ApiClient.IsAuthenticated)
        {
            __builder.AddMarkupContent(6, "<section class=\"impl-state\">Sign in to continue this track.</section>");
        }
        else if (!HasAccess)
        {
            __builder.AddMarkupContent(7, "<section class=\"impl-state\">This guide is available for the school’s operational demo roles, including Student and Parent.</section>");
        }
        else if (loading)
        {
            __builder.AddMarkupContent(8, "<section class=\"impl-state\">Opening track…</section>");
        }
        else if (track is null)
        {
            __builder.AddMarkupContent(9, "<section class=\"impl-state\">Track not found.</section>");
        }
        else if (!CanViewThisTrack)
        {
            __builder.OpenElement(10, "section");
            __builder.AddAttribute(11, "class", "impl-state");
            __builder.AddMarkupContent(12, "\n            This track is for another role.\n            ");
            // Sends the user back to the hub page, which is expected to offer their own track.
            __builder.OpenComponent<NavLink>(13);
            __builder.AddComponentParameter(14, "href", "/implement");
            __builder.AddAttribute(15, "ChildContent", (RenderFragment)(link => link.AddContent(16, "Open your track")));
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        else
        {
            BuildTrackContent(__builder, track);
        }
        __builder.CloseElement();
    }

    private void BuildTrackContent(RenderTreeBuilder __builder, ImplementerTrackDefinition current)
    {
        // Progress is null until the hub loads or when the hub has no entry for this track, so
        // percent falls back to 0.
        var progress = ProgressFor(current.TrackKey);
        var percent = progress?.PercentComplete ?? 0;
        // The catalog filters steps using the same flag that controls the note below; the list and
        // its numbering come from this filtered set.
        var steps = ImplementerTrackCatalog.VisibleSteps(current, OmitSchoolIdentityStep);

        __builder.OpenElement(20, "header");
        __builder.AddAttribute(21, "class", "impl-head");

        __builder.OpenElement(22, "div");
        __builder.OpenElement(23, "span");
        __builder.AddContent(24, Tour.IsActive ? "Trial Journey track" : "Your go-live track");
        __builder.CloseElement();
        __builder.AddMarkupContent(25, "\n                ");
        __builder.OpenElement(26, "h1");
        __builder.AddContent(27, current.Title);
        __builder.CloseElement();
        __builder.AddMarkupContent(28, "\n                ");
        __builder.OpenElement(29, "p");
        __builder.AddContent(30, current.Outcome);
        __builder.AddContent(31, " Complete steps in order. Mark done each prerequisite before opening a later form.");
        __builder.CloseElement();
        if (OmitSchoolIdentityStep)
            __builder.AddMarkupContent(32, "<p class=\"impl-note\">School identity was saved when you created the school — School Profile is not part of this track.</p>");
        __builder.CloseElement();
        __builder.AddMarkupContent(33, "\n            ");

        __builder.OpenElement(34, "aside");
        __builder.AddAttribute(35, "class", "impl-aside");
        __builder.OpenElement(36, "strong");
        __builder.AddContent(37, percent);
        __builder.AddContent(38, "%");
        __builder.CloseElement();
        __builder.OpenElement(39, "span");
        __builder.AddContent(40, progress?.CompletedCount ?? 0);
        __builder.AddContent(41, "/");
        __builder.AddContent(42, current.Steps.Count);
        __builder.AddContent(43, " done");
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.CloseElement();
        __builder.AddMarkupContent(44, "\n        ");

        __builder.OpenElement(45, "div");
        __builder.AddAttribute(46, "class", "impl-bar large");
        __builder.AddAttribute(47, "role", "progressbar");
        // The bar width and aria-valuenow share one value; a percent of 40 gives width:40%.
        __builder.AddAttribute(48, "aria-valuenow", percent);
        __builder.OpenElement(49, "span");
        __builder.AddAttribute(50, "style", "width:" + percent.ToString() + "%");
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.OpenElement(51, "ol");
        __builder.AddAttribute(52, "class", "impl-step-list");
        // Step numbers are the position in the visible list plus one, so a step left out of the
        // list shifts the later numbers down.
        for (var index = 0; index < steps.Count; index++)
        {
            var step = steps[index];
            var stepProgress = StepProgress(current.TrackKey, step.StepKey);
            // A step with no progress entry passes null to the catalog's coverage rule.
            var covered = IsCovered(stepProgress?.Status);
            // The link is built from the raw keys, for example a track key "x" and step key "y"
            // give /implement/x/y.
            var stepHref = "/implement/" + current.TrackKey + "/" + step.StepKey;

            __builder.OpenElement(53, "li");
            // Blazor omits an attribute whose value is null, so steps that are not covered get no
            // class at all.
            __builder.AddAttribute(54, "class", covered ? "done" : null);
            __builder.OpenElement(55, "a");
            __builder.AddAttribute(56, "class", "impl-step-link");
            __builder.AddAttribute(57, "href", stepHref);
            // The click handler navigates through NavigationManager. The preventDefault on the
            // next line stops the browser from also following the href, so navigation happens once
            // and the href stays on the anchor.
            __builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoStep(stepHref)));
            __builder.AddEventPreventDefaultAttribute(59, "onclick", true);

            __builder.OpenElement(60, "span");
            __builder.AddAttribute(61, "class", "num");
            __builder.AddContent(62, index + 1);
            __builder.CloseElement();
            __builder.AddMarkupContent(63, "\n                        ");

            __builder.OpenElement(64, "span");
            __builder.AddAttribute(65, "class", "copy");
            __builder.OpenElement(66, "strong");
            __builder.AddContent(67, step.Title);
            __builder.CloseElement();
            __builder.AddMarkupContent(68, "\n                            ");
            __builder.OpenElement(69, "small");
            __builder.AddMarkupContent(70, "<b>Task:</b> ");
            __builder.AddContent(71, step.MainTask);
            __builder.CloseElement();
            __builder.AddMarkupContent(72, "\n                            ");
            __builder.OpenElement(73, "small");
            __builder.AddContent(74, ImplementerTrackCatalog.MenuPathLabel(step));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(75, "\n                        ");

            __builder.OpenElement(76, "em");
            __builder.AddAttribute(77, "class", "impl-step-meta");
            // Covered steps show their status label; other steps show the estimate, for example
            // "15 min".
            __builder.AddContent(78, covered ? StatusLabel(stepProgress?.Status) : $"{step.EstimatedMinutes} min");
            __builder.CloseElement();
            __builder.AddMarkupContent(79, "\n                        <i class=\"bi bi-chevron-right impl-step-chevron\" aria-hidden=\"true\"></i>");

            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();

        // The completion panel appears at 100 percent or more.
        if (percent >= 100)
        {
            __builder.OpenElement(80, "section");
            __builder.AddAttribute(81, "class", "impl-ready");
            if (Tour.IsActive)
            {
                __builder.AddMarkupContent(82, "<h2>Track complete</h2>\n                    ");
                __builder.AddMarkupContent(83, "<p>Return to Trial Journey and start the next role track until all nine are done.</p>\n                    ");
                __builder.OpenElement(84, "button");
                __builder.AddAttribute(85, "type", "button");
                __builder.AddAttribute(86, "class", "impl-primary");
                // Records this track as complete on the tour, then moves to the tour picker.
                __builder.AddAttribute(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ContinueTrialTour));
                __builder.AddContent(88, "Continue Trial Journey");
                __builder.CloseElement();
            }
            else
            {
                __builder.AddMarkupContent(89, "<h2>You are ready</h2>\n                    ");
                __builder.AddMarkupContent(90, "<p>Use the live forms for daily work.</p>\n                    ");
                __builder.OpenComponent<NavLink>(91);
                __builder.AddComponentParameter(92, "class", "impl-primary");
                __builder.AddComponentParameter(93, "href", "/app");
                __builder.AddAttribute(94, "ChildContent", (RenderFragment)(link => link.AddContent(95, "Open dashboard hub")));
                __builder.CloseComponent();
            }
            __builder.CloseElement();
        }
    }

    /// <summary>
    /// Runs before the first render and on every parameter change, so the track always follows the
    /// current TrackKey. The hub is refetched only after initialization, so navigating between
    /// track keys refreshes progress without reloading the page.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        track = ImplementerTrackCatalog.FindTrack(TrackKey);
        if (initialized && ApiClient.IsAuthenticated && HasAccess)
        {
            hub = await ApiClient.GetImplementerHubAsync();
            RememberCompletedTourTrack();
        }
    }

    /// <summary>
    /// Runs its body once, on the first render only. It waits for InitializeAsync before checking
    /// authentication and access, and resolves the track again. It then clears loading and forces a
    /// re-render in every case, so a state message replaces the loading text.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender || initialized) return;
        initialized = true;
        await ApiClient.InitializeAsync();
        track = ImplementerTrackCatalog.FindTrack(TrackKey);
        if (ApiClient.IsAuthenticated && HasAccess)
        {
            hub = await ApiClient.GetImplementerHubAsync();
            RememberCompletedTourTrack();
        }
        loading = false;
        StateHasChanged();
    }

    /// <summary>
    /// Called after each hub fetch, so when the tour is active a track that reaches 100 percent is
    /// recorded on the tour even if the button is never pressed.
    /// </summary>
    private void RememberCompletedTourTrack()
    {
        if (!Tour.IsActive || track is null) return;
        var progress = ProgressFor(track.TrackKey);
        if ((progress?.PercentComplete ?? 0) >= 100)
            Tour.MarkTrackComplete(track.TrackKey);
    }

    /// <summary>
    /// The button that calls this is shown only at 100 percent or more; the null check covers a
    /// track key the catalog does not know.
    /// </summary>
    private void ContinueTrialTour()
    {
        if (track is not null)
            Tour.MarkTrackComplete(track.TrackKey);

        Navigation.NavigateTo(Tour.PickerRoute);
    }

    private void GoStep(string href) => Navigation.NavigateTo(href);

    /// <summary>
    /// Returns the first hub entry whose key matches, ignoring case; null while the hub is
    /// unloaded.
    /// </summary>
    private ImplementerTrackProgressResponse? ProgressFor(string trackKey)
        => hub?.Tracks.FirstOrDefault(item => item.TrackKey.Equals(trackKey, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Null when either the track progress or the matching step entry is missing.
    /// </summary>
    private ImplementerStepProgressResponse? StepProgress(string trackKey, string stepKey)
        => ProgressFor(trackKey)?.Steps.FirstOrDefault(step => step.StepKey.Equals(stepKey, StringComparison.OrdinalIgnoreCase));

    private static bool IsCovered(string? status) => ImplementerTrackCatalog.IsStepCovered(status);

    /// <summary>
    /// The status is lower-cased before matching, so "InProgress" becomes "In progress". Null or
    /// any other value gives "Ready". It is only called for covered steps, so the labels that
    /// appear depend on which statuses the catalog treats as covered.
    /// </summary>
    private static string StatusLabel(string? status) => status?.ToLowerInvariant() switch
    {
        "completed" => "Done",
        "skipped" => "Skipped",
        "inprogress" => "In progress",
        _ => "Ready"
    };
}
