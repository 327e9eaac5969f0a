/*
 * Renders an admin page where users holding the SuperAdmin role review trial leads and extend
 * their trials, with the render tree written by hand instead of generated from markup. After the
 * first render, OnAfterRenderAsync initializes the API client and loads leads only when the
 * session is signed in and authorized. BuildRenderTree then picks exactly one state section:
 * sign-in prompt, access denied, loading, load failure or the lead cards. Each card keeps its
 * chosen extension length in a dictionary keyed by lead id. ExtendAsync sends the request, records
 * a status message and reloads the list after a successful extension.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages;

/// <summary>
/// The integer passed to each builder call is a sequence number that Blazor uses to diff renders,
/// so each one must stay a unique, fixed constant for its position in this method.
/// </summary>
[Route("/settings/leads")]
public class LeadsInfo : ComponentBase
{
    /// <summary>
    /// The injected client supplies the session, the authentication flag, the lead list and the
    /// extend call that every other member here relies on.
    /// </summary>
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Null has two meanings: no load has finished yet, or the last load returned null. The render
    /// tells these apart by checking the loading flag first.
    /// </summary>
    private IReadOnlyCollection<TrialLeadResponse>? leads;
    /// <summary>
    /// An absent key means the default of 14 days applies. Entries are never removed, so a choice
    /// survives Refresh because it is keyed by LeadId and not by card position.
    /// </summary>
    private readonly Dictionary<long, int> extensionDays = new();
    /// <summary>
    /// Any non-null value disables every card's Extend button, which allows only one extension
    /// request in flight at a time.
    /// </summary>
    private long? busyLeadId;
    /// <summary>
    /// Starts true so that Refresh is disabled and the loading text can show before the first load
    /// completes.
    /// </summary>
    private bool loading = true;
    private bool succeeded;
    private string? message;

    /// <summary>
    /// Evaluated on every render, so a change to the session's roles takes effect on the next
    /// render without any cached flag to reset.
    /// </summary>
    private bool HasAccess => RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, ["SuperAdmin"]);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // PageTitle takes its text through a ChildContent fragment, and that fragment's builder
        // has its own sequence numbering.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Trial Leads Info")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        builder.OpenElement(4, "main");
        builder.AddAttribute(5, "class", "leads-page");

        builder.OpenElement(7, "header");
        builder.AddMarkupContent(9, "<div><span>Administration / Customer Management</span><h1>Leads Info</h1><p>Review public trial registrations and extend access when approved by the AlviMex owner.</p></div>\n        ");
        builder.OpenElement(10, "button");
        builder.AddAttribute(11, "type", "button");
        // Blazor re-renders after the synchronous part of this handler and again when it finishes.
        // That lets the loading section appear while LoadAsync awaits the server.
        builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
        builder.AddAttribute(13, "disabled", loading);
        builder.AddMarkupContent(15, "<i class=\"bi bi-arrow-clockwise\"></i> Refresh");
        builder.CloseElement();
        builder.CloseElement();

        // The order of checks matters. Because loading is tested before leads is null, an
        // in-flight fetch shows as loading and is not mistaken for a failed load.
        if (!ApiClient.IsAuthenticated)
        {
            builder.AddMarkupContent(16, "<section class=\"state\">Sign in to review trial leads.</section>");
        }
        else if (!HasAccess)
        {
            builder.AddMarkupContent(17, "<section class=\"state\">Leads Info is restricted to the owner (SuperAdmin).</section>");
        }
        else if (loading)
        {
            builder.AddMarkupContent(18, "<section class=\"state\">Loading trial leads...</section>");
        }
        else if (leads is null)
        {
            builder.AddMarkupContent(19, "<section class=\"state error\">Leads could not be loaded. Apply the Leads Info database migration and retry.</section>");
        }
        else
        {
            // The message stays from the last extension attempt, even across reloads, until the
            // next attempt replaces it.
            if (!string.IsNullOrWhiteSpace(message))
            {
                builder.OpenElement(20, "div");
                builder.AddAttribute(21, "class", "message " + (succeeded ? "success" : "error"));
                builder.AddAttribute(22, "role", "status");
                builder.AddContent(24, message);
                builder.CloseElement();
            }

            builder.OpenElement(25, "section");
            builder.AddAttribute(26, "class", "summary");

            builder.OpenElement(28, "div");
            builder.OpenElement(30, "strong");
            // Only the first figure counts every lead. The others use exact, case-sensitive string
            // matches. For example, with five leads where three are "Trial", one is "Expired" and
            // one has another status, the figures read 5, 3 and 1.
            builder.AddContent(32, leads.Count);
            builder.CloseElement();
            builder.AddMarkupContent(33, "<span>Total leads</span>");
            builder.CloseElement();
            builder.AddMarkupContent(34, "\n            ");

            builder.OpenElement(35, "div");
            builder.OpenElement(37, "strong");
            builder.AddContent(39, leads.Count(item => item.Status == "Trial"));
            builder.CloseElement();
            builder.AddMarkupContent(40, "<span>Active trials</span>");
            builder.CloseElement();
            builder.AddMarkupContent(41, "\n            ");

            builder.OpenElement(42, "div");
            builder.OpenElement(44, "strong");
            builder.AddContent(46, leads.Count(item => item.Status == "Expired"));
            builder.CloseElement();
            builder.AddMarkupContent(47, "<span>Expired</span>");
            builder.CloseElement();
            builder.AddMarkupContent(48, "\n            ");

            builder.OpenElement(49, "div");
            builder.OpenElement(51, "strong");
            builder.AddContent(53, leads.Count(item => item.JourneyStatus == "Completed"));
            builder.CloseElement();
            builder.AddMarkupContent(54, "<span>Journey complete</span>");
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(55, "section");
            builder.AddAttribute(56, "class", "lead-grid");
            // Each foreach iteration has its own lead variable, so the onchange and onclick
            // lambdas below bind to this card's lead and not to the last one in the list.
            foreach (var lead in leads)
            {
                builder.OpenElement(58, "article");
                builder.AddAttribute(59, "class", "lead-card");

                builder.OpenElement(61, "header");
                builder.OpenElement(63, "div");
                builder.OpenElement(65, "span");
                // The status text is lower-cased into a CSS modifier, so "Trial" becomes the class
                // list "status trial".
                builder.AddAttribute(66, "class", "status " + lead.Status.ToLowerInvariant());
                builder.AddContent(68, lead.Status);
                builder.CloseElement();
                builder.OpenElement(69, "h2");
                builder.AddContent(71, lead.SchoolName);
                builder.CloseElement();
                builder.OpenElement(72, "small");
                builder.AddContent(74, lead.Username);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(75, "\n                        ");
                builder.OpenElement(76, "strong");
                // Whole days left, rounded up and never negative. See DaysRemaining.
                builder.AddContent(78, DaysRemaining(lead));
                builder.AddContent(79, " days");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(80, "\n                    ");

                builder.OpenElement(81, "dl");

                builder.OpenElement(83, "div");
                builder.AddMarkupContent(85, "<dt>Contact</dt>");
                builder.OpenElement(86, "dd");
                builder.AddContent(88, lead.ContactName);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(89, "\n                        ");

                builder.OpenElement(90, "div");
                builder.AddMarkupContent(92, "<dt>Email</dt>");
                builder.OpenElement(93, "dd");
                builder.OpenElement(95, "a");
                // The address is used unescaped as a mailto target, so clicking it opens the
                // user's mail client.
                builder.AddAttribute(96, "href", "mailto:" + lead.Email);
                builder.AddContent(98, lead.Email);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(99, "\n                        ");

                builder.OpenElement(100, "div");
                builder.AddMarkupContent(102, "<dt>Phone</dt>");
                builder.OpenElement(103, "dd");
                builder.AddContent(105, lead.Phone);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(106, "\n                        ");

                builder.OpenElement(107, "div");
                builder.AddMarkupContent(109, "<dt>Trial period</dt>");
                builder.OpenElement(110, "dd");
                // Both ends are converted to local time and printed as day, short month name and
                // four-digit year.
                builder.AddContent(112, lead.TrialStartsAt.ToLocalTime().ToString("d MMM yyyy"));
                builder.AddMarkupContent(113, " – ");
                builder.AddContent(114, lead.TrialExpiresAt.ToLocalTime().ToString("d MMM yyyy"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(115, "\n                        ");

                builder.OpenElement(116, "div");
                builder.AddMarkupContent(118, "<dt>Extensions</dt>");
                builder.OpenElement(119, "dd");
                builder.AddContent(121, lead.ExtensionCount);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(122, "\n                        ");

                builder.OpenElement(123, "div");
                builder.AddMarkupContent(125, "<dt>Journey</dt>");
                builder.OpenElement(126, "dd");
                builder.AddContent(128, lead.JourneyStatus);
                builder.AddMarkupContent(129, " · ");
                builder.AddContent(130, lead.JourneyPercentComplete);
                builder.AddMarkupContent(131, "% · ");
                // A null current step shows as "Not started", while the status and percentage are
                // printed as they are.
                builder.AddContent(132, lead.CurrentStepTitle ?? "Not started");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(133, "\n                        ");

                builder.OpenElement(134, "div");
                builder.AddMarkupContent(136, "<dt>Time left on path</dt>");
                builder.OpenElement(137, "dd");
                builder.AddContent(139, lead.RemainingMinutes);
                builder.AddContent(140, " min remaining");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(141, "\n                        ");

                builder.OpenElement(142, "div");
                builder.AddMarkupContent(144, "<dt>Last activity</dt>");
                builder.OpenElement(145, "dd");
                // A null timestamp falls back to "No activity" through the null-conditional chain.
                builder.AddContent(147, lead.LastJourneyActivityAt?.ToLocalTime().ToString("d MMM yyyy HH:mm") ?? "No activity");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(148, "\n                        ");

                builder.OpenElement(149, "div");
                builder.AddMarkupContent(151, "<dt>Reminder</dt>");
                builder.OpenElement(152, "dd");
                // Uses HasValue instead of the ?. chain used just above, with the same result:
                // local time, or "Not sent" when absent.
                builder.AddContent(154, lead.JourneyReminderSentAt.HasValue
                    ? lead.JourneyReminderSentAt.Value.ToLocalTime().ToString("d MMM yyyy HH:mm")
                    : "Not sent");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
                builder.AddMarkupContent(155, "\n                    ");

                builder.OpenElement(156, "footer");
                builder.OpenElement(158, "label");
                builder.AddMarkupContent(160, "Extend by\n                            ");
                builder.OpenElement(161, "select");
                // The shown value comes from the dictionary, with 14 when none is stored. The 14
                // default matches one of the four options, so the select never starts on a value
                // it cannot display.
                builder.AddAttribute(162, "value", ExtensionDays(lead.LeadId));
                // The handler writes back into the dictionary for this lead only, so changing one
                // card's select leaves the others unchanged.
                builder.AddAttribute(163, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => SetExtensionDays(lead.LeadId, args)));
                builder.OpenElement(165, "option");
                builder.AddAttribute(166, "value", "7");
                builder.AddContent(168, "7 days");
                builder.CloseElement();
                builder.AddMarkupContent(169, "\n                                ");
                builder.OpenElement(170, "option");
                builder.AddAttribute(171, "value", "14");
                builder.AddContent(173, "14 days");
                builder.CloseElement();
                builder.AddMarkupContent(174, "\n                                ");
                builder.OpenElement(175, "option");
                builder.AddAttribute(176, "value", "30");
                builder.AddContent(178, "30 days");
                builder.CloseElement();
                builder.AddMarkupContent(179, "\n                                ");
                builder.OpenElement(180, "option");
                builder.AddAttribute(181, "value", "90");
                builder.AddContent(183, "90 days");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(184, "\n                        ");
                builder.OpenElement(185, "button");
                builder.AddAttribute(186, "type", "button");
                builder.AddAttribute(187, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ExtendAsync(lead)));
                // The disabled state is shared by all cards, but only the card whose LeadId
                // matches busyLeadId shows the "Extending..." label.
                builder.AddAttribute(188, "disabled", busyLeadId.HasValue);
                builder.AddMarkupContent(190, "<i class=\"bi bi-calendar-plus\"></i> ");
                builder.AddContent(191, busyLeadId == lead.LeadId ? "Extending..." : "Extend trial");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Runs its work only once. After it awaits initialization and the optional load, it calls
    /// StateHasChanged explicitly, because after-render lifecycle methods do not trigger a new
    /// render by themselves.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
        {
            return;
        }

        await ApiClient.InitializeAsync();
        if (ApiClient.IsAuthenticated && HasAccess)
        {
            await LoadAsync();
        }
        else
        {
            // When no load will happen, clearing the flag lets the sign-in or access-denied
            // section render in place of the loading text.
            loading = false;
        }

        StateHasChanged();
    }

    /// <summary>
    /// Has no error handling of its own. A null result lands in leads and shows the failure
    /// section. Callers rely on event handling or an explicit StateHasChanged to redraw.
    /// </summary>
    private async Task LoadAsync()
    {
        loading = true;
        leads = await ApiClient.GetTrialLeadsAsync();
        loading = false;
    }

    private int ExtensionDays(long leadId) => extensionDays.GetValueOrDefault(leadId, 14);

    /// <summary>
    /// A value that is missing or not numeric falls back to 14. For example, choosing "30" stores
    /// 30, and a null value stores 14.
    /// </summary>
    private void SetExtensionDays(long leadId, ChangeEventArgs args) =>
        extensionDays[leadId] = int.TryParse(args.Value?.ToString(), out var days) ? days : 14;

    /// <summary>
    /// Reads the days before the await so the request uses the value selected at click time. The
    /// reason text embeds the same number, for example "Owner-approved 30-day extension." for 30
    /// days.
    /// </summary>
    private async Task ExtendAsync(TrialLeadResponse lead)
    {
        busyLeadId = lead.LeadId;
        var days = ExtensionDays(lead.LeadId);
        var result = await ApiClient.ExtendTrialAsync(lead.LeadId, new ExtendTrialRequest(
            days,
            $"Owner-approved {days}-day extension."));
        // Cleared before reloading so that the buttons are enabled again once the refreshed list
        // renders.
        busyLeadId = null;
        // Success is judged only by whether the response carries a lead. Otherwise the server's
        // error text is shown, or a generic message when there is none.
        succeeded = result.Lead is not null;
        message = succeeded
            ? $"{lead.SchoolName}'s trial was extended by {days} days."
            : result.ErrorMessage ?? "Trial could not be extended.";

        if (succeeded)
        {
            // Reloading makes the card show the new expiry date and extension count. A failed
            // attempt leaves the current list and the error message in place.
            await LoadAsync();
        }
    }

    /// <summary>
    /// Rounds a partial day up and clamps past expiries to zero. For example, 2.1 days left shows
    /// 3, and an expiry 1.5 days ago gives a ceiling of -1, which is clamped to 0.
    /// </summary>
    private static int DaysRemaining(TrialLeadResponse lead) =>
        Math.Max(0, (int)Math.Ceiling((lead.TrialExpiresAt - DateTime.UtcNow).TotalDays));
}
