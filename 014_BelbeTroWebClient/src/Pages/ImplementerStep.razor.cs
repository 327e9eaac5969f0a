/*
 * Renders one step of an implementation guide track and moves the user through the track's steps.
 * After the first render it initializes the API client and looks up the track and step in
 * ImplementerTrackCatalog. It then loads the user's progress hub from the server and registers the
 * step as started when the hub does not yet count it as covered. The render tree shows
 * breadcrumbs, the step's task, its menu path, pending prerequisites and the action buttons, all
 * gated on the same pending-prerequisite check. The buttons open the live form with the coach
 * armed, or mark the step done or skipped and navigate to the next visible step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BelbeTro.Web.Client;
using BelbeTro.Web.Client.Layout;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages
{
    /// <summary>
    /// The two route segments fill TrackKey and StepKey; moving between steps keeps this component
    /// instance, so OnParametersSetAsync has to reload when StepKey changes.
    /// </summary>
    [Route("/implement/{TrackKey}/{StepKey}")]
    public class ImplementerStep : ComponentBase
    {
        /// <summary>
        /// Added to the elements this component emits, including inside its markup strings, so that
        /// the component's scoped style rules match them.
        /// </summary>
        private const string ScopeAttribute = "b-uwsak0ex0e";
        /// <summary>
        /// Tooltip on the Open form and Mark done buttons while prerequisites are pending.
        /// </summary>
        private const string LockedTitle = "Mark done all prerequisites first";
        /// <summary>
        /// Breadcrumb separator placed after the Tracks link and after the track link.
        /// </summary>
        private const string ChevronMarkup = "\n            <i class=\"bi bi-chevron-right\" b-uwsak0ex0e></i>\n            ";

        [Inject] private NavigationManager Navigation { get; set; } = default!;
        [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;
        [Inject] private ImplementerCoachState Coach { get; set; } = default!;
        [Inject] private TrialImplementerTourState Tour { get; set; } = default!;

        [Parameter] public string TrackKey { get; set; } = string.Empty;
        [Parameter] public string StepKey { get; set; } = string.Empty;

        /// <summary>
        /// Stays true until the first load finishes, so the page shows the opening message rather
        /// than a not-found state.
        /// </summary>
        private bool loading = true;
        /// <summary>
        /// Set once in OnAfterRenderAsync; until then OnParametersSetAsync does nothing, so no load
        /// starts before the API client is initialized.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// Disables the three action buttons while OpenLiveAsync or FinishStepAsync is waiting on
        /// the server.
        /// </summary>
        private bool busy;
        /// <summary>
        /// Message from a failed save in FinishStepAsync; cleared when another action starts.
        /// </summary>
        private string? stepError;
        /// <summary>
        /// Step key whose hub data was last fetched, compared case-insensitively with StepKey to
        /// decide whether to fetch again. It is only set when the fetch ran, that is when the user
        /// was signed in with access and both catalog lookups succeeded.
        /// </summary>
        private string? loadedStepKey;
        private ImplementerHubResponse? hub;
        private ImplementerTrackDefinition? track;
        private ImplementerStepDefinition? step;

        /// <summary>
        /// Route-level role check for the guide using the session's roles and permissions; with no
        /// session both arguments are null.
        /// </summary>
        private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/implement",
            ApiClient.Session?.Roles, ApiClient.Session?.Permissions);

        /// <summary>
        /// Hides the school identity step when the trial tour is running, the session is a trial,
        /// or the session already carries a school name.
        /// </summary>
        private bool OmitSchoolIdentityStep =>
            Tour.IsActive || ApiClient.IsTrialSession || !string.IsNullOrWhiteSpace(ApiClient.Session?.SchoolName);

        /// <summary>
        /// Visible steps of the current track, recomputed from the catalog on each access; empty
        /// when the track was not found.
        /// </summary>
        private IReadOnlyList<ImplementerStepDefinition> ActiveSteps =>
            track is not null
                ? ImplementerTrackCatalog.VisibleSteps(track, OmitSchoolIdentityStep)
                : Array.Empty<ImplementerStepDefinition>();

        /// <summary>
        /// Position of the current step among the visible steps, matched case-insensitively, or -1
        /// when no step is loaded or it is hidden. Example: with five visible steps and the current
        /// one third, StepIndex is 2, DisplayStepNumber is 3, NextStep is index 3 and PreviousStep
        /// is index 1.
        /// </summary>
        private int StepIndex =>
            step is not null
                ? ActiveSteps.ToList().FindIndex(item => item.StepKey.Equals(step.StepKey, StringComparison.OrdinalIgnoreCase))
                : -1;

        /// <summary>
        /// Falls back to 1 when the step is not among the visible steps, so the crumb never reads
        /// "Step 0".
        /// </summary>
        private int DisplayStepNumber => StepIndex >= 0 ? StepIndex + 1 : 1;

        /// <summary>
        /// Null on the last visible step or when StepIndex is -1; FinishStepAsync then returns to
        /// the track page and the coach gets no next step key.
        /// </summary>
        private ImplementerStepDefinition? NextStep =>
            StepIndex >= 0 && StepIndex < ActiveSteps.Count - 1 ? ActiveSteps[StepIndex + 1] : null;

        /// <summary>
        /// Null on the first visible step, which hides the Previous link.
        /// </summary>
        private ImplementerStepDefinition? PreviousStep =>
            StepIndex > 0 ? ActiveSteps[StepIndex - 1] : null;

        /// <summary>
        /// Server progress rows for this route's track; empty when the hub is not loaded or lists
        /// no such track.
        /// </summary>
        private IReadOnlyList<ImplementerStepProgressResponse> TrackProgressSteps =>
            hub?.Tracks.FirstOrDefault(item => item.TrackKey.Equals(TrackKey, StringComparison.OrdinalIgnoreCase))
                ?.Steps?.ToList() ?? [];

        /// <summary>
        /// Drops the school identity step whenever it is hidden, so a step whose only prerequisite
        /// is that hidden step counts as having none.
        /// </summary>
        private bool HasNoPrerequisitesInTrack =>
            ImplementerTrackCatalog.GetPrerequisiteSteps(TrackKey, StepKey)
                .Where(item => !OmitSchoolIdentityStep || !ImplementerTrackCatalog.IsTrialSchoolIdentityStep(item.Step.StepKey))
                .ToList().Count == 0;

        /// <summary>
        /// Prerequisites the catalog reports as not done according to TrackProgressSteps, with the
        /// same school identity filter; each pair's Index is shown as its list number.
        /// </summary>
        private IReadOnlyList<(int Index, ImplementerStepDefinition Step)> PendingPrerequisites =>
            ImplementerTrackCatalog.GetPendingPrerequisiteSteps(TrackKey, StepKey, TrackProgressSteps)
                .Where(item => !OmitSchoolIdentityStep || !ImplementerTrackCatalog.IsTrialSchoolIdentityStep(item.Step.StepKey))
                .ToList();

        /// <summary>
        /// Single gate for the how-to list, the lock note and all three action buttons, and
        /// rechecked inside OpenLiveAsync and FinishStepAsync.
        /// </summary>
        private bool CanContinueActivity => PendingPrerequisites.Count == 0;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Tab title uses the step title, or a generic title while the step is unknown.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
                title.AddContent(2, step?.Title ?? "Implementation step")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n\n");

            builder.OpenElement(4, "main");
            builder.AddAttribute(5, "class", "impl-shell step-page");
            builder.AddAttribute(6, ScopeAttribute);

            // The checks run in this order, so the sign-in and role messages win over the loading
            // message, and not-found appears only after a load has finished.
            if (!ApiClient.IsAuthenticated)
            {
                builder.AddMarkupContent(7, "<section class=\"impl-state\" b-uwsak0ex0e>Sign in to continue this step.</section>");
            }
            else if (!HasAccess)
            {
                builder.AddMarkupContent(8, "<section class=\"impl-state\" b-uwsak0ex0e>This guide is for Admin, Accountant, Teacher, and Principal roles.</section>");
            }
            else if (loading)
            {
                builder.AddMarkupContent(9, "<section class=\"impl-state\" b-uwsak0ex0e>Opening step…</section>");
            }
            else if (track is null || step is null)
            {
                // Reached when either catalog lookup failed for the route keys.
                RenderNotFound(builder);
            }
            else
            {
                // Each helper receives the track or step already checked for null in this branch.
                RenderCrumb(builder, track);
                RenderMission(builder, step);
                RenderMenuPath(builder, step);
                RenderPrerequisites(builder, track, step);
                RenderActions(builder, track);
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Shown when the route keys match no catalog track and step; links back to the guide's
        /// track list.
        /// </summary>
        private static void RenderNotFound(RenderTreeBuilder builder)
        {
            builder.OpenElement(10, "section");
            builder.AddAttribute(11, "class", "impl-state");
            builder.AddAttribute(12, ScopeAttribute);
            builder.AddContent(13, "Step not found. ");
            builder.OpenComponent<NavLink>(14);
            builder.AddComponentParameter(15, "href", "/implement");
            builder.AddAttribute(16, "ChildContent", (RenderFragment)(link => link.AddContent(17, "Back to guide")));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Breadcrumb of track list, track page and the step's position, e.g. "Step 3 of 5",
        /// counted over visible steps only.
        /// </summary>
        private void RenderCrumb(RenderTreeBuilder builder, ImplementerTrackDefinition currentTrack)
        {
            builder.OpenElement(18, "nav");
            builder.AddAttribute(19, "class", "impl-crumb");
            builder.AddAttribute(20, ScopeAttribute);

            builder.OpenComponent<NavLink>(21);
            builder.AddComponentParameter(22, "href", "/implement");
            builder.AddAttribute(23, "ChildContent", (RenderFragment)(link => link.AddContent(24, "Tracks")));
            builder.CloseComponent();
            builder.AddMarkupContent(25, ChevronMarkup);

            builder.OpenComponent<NavLink>(26);
            builder.AddComponentParameter(27, "href", $"/implement/{currentTrack.TrackKey}");
            builder.AddAttribute(28, "ChildContent", (RenderFragment)(link => link.AddContent(29, currentTrack.Title)));
            builder.CloseComponent();
            builder.AddMarkupContent(30, ChevronMarkup);

            builder.OpenElement(31, "span");
            builder.AddAttribute(32, ScopeAttribute);
            builder.AddContent(33, "Step ");
            builder.AddContent(34, DisplayStepNumber);
            builder.AddContent(35, " of ");
            builder.AddContent(36, ActiveSteps.Count);
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Shows the step's main task and the reason given for its form.
        /// </summary>
        private static void RenderMission(RenderTreeBuilder builder, ImplementerStepDefinition currentStep)
        {
            builder.OpenElement(37, "section");
            builder.AddAttribute(38, "class", "impl-mission");
            builder.AddAttribute(39, "aria-label", "Main task");
            builder.AddAttribute(40, ScopeAttribute);
            builder.AddMarkupContent(41, "<div class=\"mission-badge\" b-uwsak0ex0e><i class=\"bi bi-bullseye\" aria-hidden=\"true\" b-uwsak0ex0e></i> You are working on</div>\n            ");

            builder.OpenElement(42, "p");
            builder.AddAttribute(43, "class", "mission-title");
            builder.AddAttribute(44, ScopeAttribute);
            builder.AddContent(45, currentStep.MainTask);
            builder.CloseElement();
            builder.AddMarkupContent(46, "\n            ");

            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "mission-why");
            builder.AddAttribute(49, ScopeAttribute);
            builder.AddMarkupContent(50, "<span class=\"mission-why-label\" b-uwsak0ex0e>Why this form</span>\n                ");
            builder.OpenElement(51, "p");
            builder.AddAttribute(52, ScopeAttribute);
            builder.AddContent(53, currentStep.WhyThisForm);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Lists the menu path entries in order, followed by the route of the step's live form.
        /// </summary>
        private static void RenderMenuPath(RenderTreeBuilder builder, ImplementerStepDefinition currentStep)
        {
            builder.OpenElement(54, "section");
            builder.AddAttribute(55, "class", "impl-nav-path");
            builder.AddAttribute(56, "aria-label", "Where to click");
            builder.AddAttribute(57, ScopeAttribute);
            builder.AddMarkupContent(58, "<span b-uwsak0ex0e>Menu path</span>\n            ");

            builder.OpenElement(59, "ol");
            builder.AddAttribute(60, ScopeAttribute);
            // One list item per menu path entry; an empty MenuPath leaves an empty list.
            foreach (var entry in currentStep.MenuPath)
            {
                builder.OpenElement(61, "li");
                builder.AddAttribute(62, ScopeAttribute);
                builder.AddContent(63, entry);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(64, "\n            ");

            builder.OpenElement(65, "code");
            builder.AddAttribute(66, ScopeAttribute);
            builder.AddContent(67, currentStep.Route);
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Shows the step header, then one of three prerequisite states, then the how-to list when
        /// the step can be continued.
        /// </summary>
        private void RenderPrerequisites(RenderTreeBuilder builder, ImplementerTrackDefinition currentTrack,
            ImplementerStepDefinition currentStep)
        {
            builder.OpenElement(68, "section");
            builder.AddAttribute(69, "class", "impl-prereqs");
            builder.AddAttribute(70, "aria-label", "Prerequisite steps");
            builder.AddAttribute(71, ScopeAttribute);

            builder.OpenElement(72, "header");
            builder.AddAttribute(73, ScopeAttribute);
            builder.AddMarkupContent(74, "<span class=\"prereq-kicker\" b-uwsak0ex0e>Before you start</span>\n                ");
            builder.OpenElement(75, "h2");
            builder.AddAttribute(76, ScopeAttribute);
            builder.AddContent(77, currentStep.Title);
            builder.CloseElement();
            builder.AddMarkupContent(78, "\n                ");
            builder.OpenElement(79, "p");
            builder.AddAttribute(80, ScopeAttribute);
            builder.AddContent(81, currentStep.Caption);
            builder.CloseElement();
            builder.CloseElement();

            // Checked before the pending count: a step whose prerequisites are all done shows
            // "complete", while one with none shows "No prerequisites".
            if (HasNoPrerequisitesInTrack)
            {
                builder.AddMarkupContent(82, "<div class=\"prereq-empty\" b-uwsak0ex0e><i class=\"bi bi-check-circle-fill\" aria-hidden=\"true\" b-uwsak0ex0e></i>\n                    <div b-uwsak0ex0e><strong b-uwsak0ex0e>No prerequisites</strong>\n                        <span b-uwsak0ex0e>This is the first step in the track. You can start here.</span></div></div>");
            }
            else if (PendingPrerequisites.Count == 0)
            {
                builder.AddMarkupContent(83, "<div class=\"prereq-empty\" b-uwsak0ex0e><i class=\"bi bi-check-circle-fill\" aria-hidden=\"true\" b-uwsak0ex0e></i>\n                    <div b-uwsak0ex0e><strong b-uwsak0ex0e>Prerequisites complete</strong>\n                        <span b-uwsak0ex0e>All earlier steps are Mark done. You can open this form and continue.</span></div></div>");
            }
            else
            {
                builder.AddMarkupContent(84, "<p class=\"prereq-intro\" b-uwsak0ex0e>\n                    To start this form activity you must <strong b-uwsak0ex0e>complete / Mark done</strong> these pending prerequisite steps first.\n                    Open each link, finish the work, then Mark done. Open form stays locked until every item below is done.\n                </p>\n                ");
                builder.OpenElement(85, "ol");
                builder.AddAttribute(86, "class", "impl-prereq-list");
                builder.AddAttribute(87, ScopeAttribute);
                // Each pending prerequisite becomes a link to that step's page in the same track.
                foreach (var prerequisite in PendingPrerequisites)
                {
                    builder.OpenElement(88, "li");
                    builder.AddAttribute(89, ScopeAttribute);
                    builder.OpenComponent<NavLink>(90);
                    builder.AddComponentParameter(91, "href", $"/implement/{currentTrack.TrackKey}/{prerequisite.Step.StepKey}");
                    builder.AddComponentParameter(92, "class", "prereq-link");
                    // RenderPrerequisiteLink uses sequence numbers 94 to 114, which sit between
                    // this block's numbers, so no two render positions share a number.
                    builder.AddAttribute(93, "ChildContent", (RenderFragment)(link => RenderPrerequisiteLink(link, prerequisite)));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // The how-to list stays hidden while any prerequisite is pending, not only when it has
            // no entries.
            if (currentStep.HowToSteps.Count > 0 && CanContinueActivity)
            {
                builder.OpenElement(115, "details");
                builder.AddAttribute(116, "class", "impl-live-howto");
                // The open attribute has no value, so the details element starts expanded.
                builder.AddAttribute(117, "open");
                builder.AddAttribute(118, ScopeAttribute);
                builder.AddMarkupContent(119, "<summary b-uwsak0ex0e>How to use the live form</summary>\n                    ");
                builder.OpenElement(120, "ol");
                builder.AddAttribute(121, "class", "impl-howto-list");
                builder.AddAttribute(122, ScopeAttribute);
                for (var index = 0; index < currentStep.HowToSteps.Count; index++)
                {
                    builder.OpenElement(123, "li");
                    builder.AddAttribute(124, ScopeAttribute);
                    builder.OpenElement(125, "span");
                    builder.AddAttribute(126, "class", "howto-num");
                    builder.AddAttribute(127, ScopeAttribute);
                    // Shown numbers start at 1 for the first entry.
                    builder.AddContent(128, index + 1);
                    builder.CloseElement();
                    builder.AddMarkupContent(129, "\n                                ");
                    builder.OpenElement(130, "span");
                    builder.AddAttribute(131, "class", "howto-text");
                    builder.AddAttribute(132, ScopeAttribute);
                    builder.AddContent(133, currentStep.HowToSteps[index]);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Builds the content of one prerequisite link: list number, title, main task, menu path
        /// label and an arrow.
        /// </summary>
        private static void RenderPrerequisiteLink(RenderTreeBuilder builder,
            (int Index, ImplementerStepDefinition Step) prerequisite)
        {
            builder.OpenElement(94, "span");
            builder.AddAttribute(95, "class", "prereq-num");
            builder.AddAttribute(96, ScopeAttribute);
            // The number comes from the catalog's prerequisite pair, not from the loop position in
            // RenderPrerequisites.
            builder.AddContent(97, prerequisite.Index);
            builder.CloseElement();
            builder.AddMarkupContent(98, "\n                                ");

            builder.OpenElement(99, "span");
            builder.AddAttribute(100, "class", "prereq-copy");
            builder.AddAttribute(101, ScopeAttribute);
            builder.OpenElement(102, "strong");
            builder.AddAttribute(103, ScopeAttribute);
            builder.AddContent(104, prerequisite.Step.Title);
            builder.CloseElement();
            builder.AddMarkupContent(105, "\n                                    ");
            builder.OpenElement(106, "small");
            builder.AddAttribute(107, ScopeAttribute);
            builder.AddContent(108, prerequisite.Step.MainTask);
            builder.CloseElement();
            builder.AddMarkupContent(109, "\n                                    ");
            builder.OpenElement(110, "em");
            builder.AddAttribute(111, ScopeAttribute);
            builder.AddContent(112, ImplementerTrackCatalog.MenuPathLabel(prerequisite.Step));
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(113, "\n                                ");
            builder.AddMarkupContent(114, "<span class=\"prereq-go\" b-uwsak0ex0e>Open step <i class=\"bi bi-arrow-right\" aria-hidden=\"true\" b-uwsak0ex0e></i></span>");
        }

        /// <summary>
        /// Footer with the save error, the lock note and the three action buttons, plus a Previous
        /// link when there is an earlier visible step.
        /// </summary>
        private void RenderActions(RenderTreeBuilder builder, ImplementerTrackDefinition currentTrack)
        {
            builder.OpenElement(134, "footer");
            builder.AddAttribute(135, "class", "impl-actions");
            builder.AddAttribute(136, ScopeAttribute);

            // The save error uses role alert and the lock note role status, so assistive
            // technology announces them.
            if (!string.IsNullOrWhiteSpace(stepError))
            {
                builder.OpenElement(137, "p");
                builder.AddAttribute(138, "class", "impl-lock-note");
                builder.AddAttribute(139, "role", "alert");
                builder.AddAttribute(140, ScopeAttribute);
                builder.AddContent(141, stepError);
                builder.CloseElement();
            }

            if (!CanContinueActivity)
            {
                builder.OpenElement(142, "p");
                builder.AddAttribute(143, "class", "impl-lock-note");
                builder.AddAttribute(144, "role", "status");
                builder.AddAttribute(145, ScopeAttribute);
                builder.AddMarkupContent(146, "<i class=\"bi bi-lock-fill\" aria-hidden=\"true\" b-uwsak0ex0e></i>\n                    Open form is locked until you Mark done all pending prerequisites (");
                // Counts only prerequisites still pending after the school identity filter.
                builder.AddContent(147, PendingPrerequisites.Count);
                builder.AddMarkupContent(148, " left).\n                ");
                builder.CloseElement();
            }

            builder.OpenElement(149, "button");
            builder.AddAttribute(150, "type", "button");
            builder.AddAttribute(151, "class", "impl-primary");
            builder.AddAttribute(152, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenLiveAsync));
            // Blazor leaves the disabled attribute out when the value is false.
            builder.AddAttribute(153, "disabled", busy || !CanContinueActivity);
            // A null value drops the title attribute, so the tooltip appears only while locked.
            builder.AddAttribute(154, "title", CanContinueActivity ? null : LockedTitle);
            builder.AddAttribute(155, ScopeAttribute);
            builder.AddMarkupContent(156, "<i class=\"bi bi-box-arrow-up-right\" b-uwsak0ex0e></i> Open form &amp; follow steps\n            ");
            builder.CloseElement();
            builder.AddMarkupContent(157, "\n            ");

            builder.OpenElement(158, "button");
            builder.AddAttribute(159, "type", "button");
            builder.AddAttribute(160, "class", "impl-secondary");
            builder.AddAttribute(161, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CompleteAsync));
            builder.AddAttribute(162, "disabled", busy || !CanContinueActivity);
            builder.AddAttribute(163, "title", CanContinueActivity ? null : LockedTitle);
            builder.AddAttribute(164, ScopeAttribute);
            builder.AddMarkupContent(165, "<i class=\"bi bi-check2\" b-uwsak0ex0e></i> Mark done — next activity\n            ");
            builder.CloseElement();
            builder.AddMarkupContent(166, "\n            ");

            builder.OpenElement(167, "button");
            builder.AddAttribute(168, "type", "button");
            builder.AddAttribute(169, "class", "impl-link");
            builder.AddAttribute(170, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SkipAsync));
            // The skip button is locked by the same condition but has no tooltip.
            builder.AddAttribute(171, "disabled", busy || !CanContinueActivity);
            builder.AddAttribute(172, ScopeAttribute);
            builder.AddMarkupContent(173, "Skip — next activity");
            builder.CloseElement();

            // Read once, since the property recomputes StepIndex on each access.
            var previous = PreviousStep;
            if (previous is not null)
            {
                builder.OpenComponent<NavLink>(174);
                builder.AddComponentParameter(175, "class", "impl-link");
                builder.AddComponentParameter(176, "href", $"/implement/{currentTrack.TrackKey}/{previous.StepKey}");
                builder.AddAttribute(177, "ChildContent", (RenderFragment)(link =>
                    link.AddMarkupContent(178, "<i class=\"bi bi-arrow-left\" b-uwsak0ex0e></i> Previous")));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Runs on every parameter set, including navigation to another step on this route. Before
        /// initialization it returns and leaves the first load to OnAfterRenderAsync. Afterwards it
        /// re-reads the catalog each time but refetches the hub only when StepKey differs from the
        /// last fetched key, such as after moving to the next step.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (!initialized)
                return;

            await LoadStepAsync(!string.Equals(loadedStepKey, StepKey, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Does the first load once, after the first render, so the API client is initialized
        /// before any server call; the flag stops a second start.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!firstRender || initialized)
                return;

            initialized = true;
            // Must finish before LoadStepAsync, which reads authentication and session data from
            // the client.
            await ApiClient.InitializeAsync();
            await LoadStepAsync(forceReload: true);
        }

        /// <summary>
        /// Resolves the track and step from the route keys and redirects away from a hidden school
        /// identity step. When forceReload is set and the user may see the guide, it loads the hub
        /// and registers the step as started.
        /// </summary>
        private async Task LoadStepAsync(bool forceReload)
        {
            loading = true;
            track = ImplementerTrackCatalog.FindTrack(TrackKey);
            step = ImplementerTrackCatalog.FindStep(TrackKey, StepKey);

            if (ShouldSkipTrialSchoolIdentityStep())
            {
                // Prefers the first visible step; the lookup over all track steps only matters
                // when ActiveSteps is empty.
                var firstStep = ActiveSteps.FirstOrDefault() ?? track?.Steps
                    .FirstOrDefault(item => !ImplementerTrackCatalog.IsTrialSchoolIdentityStep(item.StepKey));
                // replace: true swaps the history entry, so Back does not return to the hidden
                // step; with no target step the user goes to the track page.
                Navigation.NavigateTo(firstStep is null
                    ? $"/implement/{TrackKey}"
                    : $"/implement/{TrackKey}/{firstStep.StepKey}", forceLoad: false, replace: true);
                // Leaves loading true; the navigation sets new parameters, and the load they
                // trigger clears it.
                return;
            }

            if (forceReload && ApiClient.IsAuthenticated && HasAccess && track is not null && step is not null)
            {
                hub = await ApiClient.GetImplementerHubAsync();
                // Starts the step only when the hub does not count it as covered, then refetches
                // so the progress rows, and with them the prerequisite state, include the start.
                if (!IsStepAlreadyCovered(track.TrackKey, step.StepKey))
                {
                    await ApiClient.StartImplementerStepAsync(track.TrackKey, step.StepKey);
                    hub = await ApiClient.GetImplementerHubAsync();
                }

                loadedStepKey = step.StepKey;
            }

            // StateHasChanged is needed because this method also runs from OnAfterRenderAsync,
            // after which Blazor does not render again on its own.
            loading = false;
            StateHasChanged();
        }

        /// <summary>
        /// True only for the school identity step while that step is hidden.
        /// </summary>
        private bool ShouldSkipTrialSchoolIdentityStep() =>
            ImplementerTrackCatalog.IsTrialSchoolIdentityStep(StepKey) && OmitSchoolIdentityStep;

        /// <summary>
        /// Hands the coach the current track and step texts plus the next step key, which is null
        /// on the last visible step; does nothing when no step is loaded.
        /// </summary>
        private void ArmCoach()
        {
            if (track is null || step is null)
                return;

            Coach.Enter(track.TrackKey, step.StepKey, track.Title, step.Title, step.MainTask, step.WhyThisForm,
                ImplementerTrackCatalog.MenuPathLabel(step), NextStep?.StepKey);
        }

        /// <summary>
        /// Records the step as started if the hub does not yet cover it, arms the coach, then moves
        /// to the step's live form route inside the app.
        /// </summary>
        private async Task OpenLiveAsync()
        {
            if (track is null || step is null || !CanContinueActivity)
                return;

            // The buttons show as disabled during the start call, because Blazor re-renders the
            // component when an event handler first yields.
            busy = true;
            stepError = null;
            if (!IsStepAlreadyCovered(track.TrackKey, step.StepKey))
                await ApiClient.StartImplementerStepAsync(track.TrackKey, step.StepKey);

            ArmCoach();
            busy = false;
            Navigation.NavigateTo(step.Route, forceLoad: false);
        }

        private async Task CompleteAsync()
        {
            await FinishStepAsync(complete: true);
        }

        private async Task SkipAsync()
        {
            await FinishStepAsync(complete: false);
        }

        /// <summary>
        /// Shared body of the Mark done and Skip buttons. It saves the step's new status, then on
        /// success clears the coach and moves to the next visible step, or to the track page after
        /// the last one. The busy check also stops a second click from saving twice.
        /// </summary>
        private async Task FinishStepAsync(bool complete)
        {
            if (track is null || step is null || !CanContinueActivity || busy)
                return;

            busy = true;
            stepError = null;
            var currentTrackKey = track.TrackKey;
            // The next step is taken from the visible steps before the save and used for the
            // navigation after it.
            var next = NextStep;
            var saved = complete
                ? await ApiClient.CompleteImplementerStepAsync(currentTrackKey, step.StepKey)
                : await ApiClient.SkipImplementerStepAsync(currentTrackKey, step.StepKey);

            // A null result means the save failed: the client's last error, or a generic message,
            // is shown and the user stays on the step with the buttons enabled again.
            if (saved is null)
            {
                stepError = ApiClient.LastImplementerError ?? "Could not update this guide step. Try again.";
                busy = false;
                return;
            }

            Coach.Clear();
            busy = false;
            Navigation.NavigateTo(next is null ? $"/implement/{currentTrackKey}"
                : $"/implement/{currentTrackKey}/{next.StepKey}", forceLoad: false);
        }

        /// <summary>
        /// Reads the step's status from the loaded hub, matching track and step keys
        /// case-insensitively. The status is null when the hub is not loaded or lacks the entry,
        /// and the catalog decides whether a status counts as covered.
        /// </summary>
        private bool IsStepAlreadyCovered(string trackKey, string stepKey)
        {
            var status = hub?.Tracks.FirstOrDefault(item => item.TrackKey.Equals(trackKey, StringComparison.OrdinalIgnoreCase))
                ?.Steps.FirstOrDefault(item => item.StepKey.Equals(stepKey, StringComparison.OrdinalIgnoreCase))?.Status;
            return ImplementerTrackCatalog.IsStepCovered(status);
        }
    }
}
