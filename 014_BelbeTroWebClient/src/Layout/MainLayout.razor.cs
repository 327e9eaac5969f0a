/*
 * Builds the signed-in workspace shell in hand-written render-tree code: a sidebar and top menu
 * built from API menu data, a notice bell, a user menu, trial-journey and implementation-guide
 * bars, and the routed page body. Guests get no sidebar, top bar, help drawer or voice dialog.
 * Menu entries become MenuSection and MenuNode trees, filtered at render time by flags, configured
 * permissions, role route access, license state and search text. Popups exclude each other, and
 * every navigation closes them, updates tabs and refetches the guide hub. Startup runs once after
 * the first render; session changes reload the menu and restart notice polling.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using BelbeTro.Web.Client.Components;
using BelbeTro.Web.Client.Components.Navigation;

namespace BelbeTro.Web.Client.Layout;

/// <summary>
/// Layout component whose markup is emitted directly through RenderTreeBuilder. IDisposable is
/// implemented so that event handlers are detached and notice polling is stopped when the layout
/// goes away.
/// </summary>
public class MainLayout : LayoutComponentBase, IDisposable
{
    /// <summary>
    /// Used only to apply the theme through the belbeTroTheme.apply script function and to show the
    /// browser confirm prompt before logging out with unsaved tabs.
    /// </summary>
    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// Only its Context is read here; a non-null Context makes the compact voice command button
    /// appear in the top bar.
    /// </summary>
    [Inject]
    private VoiceCommandSession VoiceSession { get; set; } = default!;

    /// <summary>
    /// Read only when choosing the next guide step: an active tour is one of the conditions that
    /// marks the school as a sample school for VisibleSteps.
    /// </summary>
    [Inject]
    private TrialImplementerTourState Tour { get; set; } = default!;

    /// <summary>
    /// Shared state for the implementation-guide bar. Its track, step, texts and routes are
    /// rendered, and it is cleared on dismiss, on navigation from the bar and after a step is
    /// marked done.
    /// </summary>
    [Inject]
    private ImplementerCoachState ImplementerCoach { get; set; } = default!;

    /// <summary>
    /// Holds the trial-journey return target; CaptureJourneyReturn fills or clears it on each
    /// navigation and ReturnToJourney consumes it.
    /// </summary>
    [Inject]
    private TrialJourneyReturnState JourneyReturn { get; set; } = default!;

    /// <summary>
    /// Only cleared here, at logout, together with the tab state.
    /// </summary>
    [Inject]
    private WorkspaceDocumentState DocumentState { get; set; } = default!;

    /// <summary>
    /// Workspace tabs are restored once at startup and opened for each tracked page. Before logout
    /// and external navigation they are checked for unsaved changes, and they are cleared after
    /// logout.
    /// </summary>
    [Inject]
    private WorkspaceTabState TabState { get; set; } = default!;

    /// <summary>
    /// Global loading flag; its Changed event triggers a re-render so the loading indicator above
    /// the page body follows it.
    /// </summary>
    [Inject]
    private LoadingState LoadingState { get; set; } = default!;

    /// <summary>
    /// Source of session, roles, permissions, license state, menu, notices and guide data. It also
    /// raises the session, branding, notice and menu events this layout listens to.
    /// </summary>
    [Inject]
    private BelbeTroApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Titles, help topics and active-menu checks all read Navigation.Uri at call time, so they
    /// follow the location current during each render.
    /// </summary>
    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// Guards the startup sequence in OnAfterRenderAsync so it runs at most once per component
    /// instance.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// Flipped by the sidebar toggles. The app-shell gets the sidebar-collapsed class only while
    /// the user is also authenticated. Sidebar link clicks and OpenHelp set it back to false.
    /// </summary>
    private bool sidebarCollapsed;
    /// <summary>
    /// The notice panel, user menu and top-bar dropdown behave as mutually exclusive popups: each
    /// opener clears the others, and a location change clears all of them.
    /// </summary>
    private bool noticePanelOpen;
    private bool userMenuOpen;
    /// <summary>
    /// Id of the single open top-bar dropdown section, or null when none is open. It is compared
    /// ordinally with MenuSection.Id.
    /// </summary>
    private string? openTopbarMenuId;
    /// <summary>
    /// Id of the open flyout inside the open dropdown. It is reset whenever the dropdown changes or
    /// closes, so a flyout never carries over into another section.
    /// </summary>
    private string? openTopbarSubmenuId;
    private bool helpOpen;
    /// <summary>
    /// Set while the return-to-Super-Admin call runs. It disables the button, changes its label and
    /// makes a second click return at once.
    /// </summary>
    private bool returningToSuperAdmin;
    /// <summary>
    /// Same pattern for logout: it blocks re-entry and relabels the menu item until the logout call
    /// finishes.
    /// </summary>
    private bool loggingOut;
    /// <summary>
    /// Message shown above the page body when the Super Admin session cannot be restored; it is
    /// cleared at the start of each new attempt.
    /// </summary>
    private string? sessionSwitchError;
    private int unreadNoticeCount;
    /// <summary>
    /// Token source and task of the current poll loop. StopNoticePolling cancels and drops them
    /// before a new loop starts, so at most one loop is referenced at a time.
    /// </summary>
    private CancellationTokenSource? noticePollingCancellation;
    private Task? noticePollingTask;
    /// <summary>
    /// Re-entry guard for RefreshNoticesAsync: a timer tick, an event or opening the panel during a
    /// running refresh returns at once instead of sending duplicate requests.
    /// </summary>
    private bool noticeRefreshInProgress;
    /// <summary>
    /// Null when the license request failed or has not run yet; IsRouteLicensed then treats every
    /// route as licensed.
    /// </summary>
    private LicenseStateResponse? licenseState;
    /// <summary>
    /// While busy, the Mark done button is disabled for the duration of the completion call. The
    /// error text comes from the API client or a fixed fallback.
    /// </summary>
    private bool implementerCoachBusy;
    private string? implementerCoachError;
    /// <summary>
    /// Guide hub fetched on navigation while the coach bar is shown, and null otherwise. A null hub
    /// makes the pending prerequisite list empty.
    /// </summary>
    private ImplementerHubResponse? implementerCoachHub;

    /// <summary>
    /// Sidebar search text, bound on every keystroke. Any non-blank value filters nodes by title
    /// and forces every section and parent with a match open.
    /// </summary>
    private string menuSearch = string.Empty;
    private IReadOnlyList<NoticeboardPostResponse> recentNotices = Array.Empty<NoticeboardPostResponse>();
    /// <summary>
    /// Ids the user has collapsed. A section or parent node is expanded unless its id is in these
    /// sets; search text and an active route override a collapse.
    /// </summary>
    private readonly HashSet<string> collapsedSections = [];
    private readonly HashSet<string> collapsedNodes = [];
    /// <summary>
    /// Replaced as a whole by LoadSidebarMenuAsync; both the sidebar and the top bar are built from
    /// this list.
    /// </summary>
    private IReadOnlyList<MenuSection> databaseSidebarSections = Array.Empty<MenuSection>();

    /// <summary>
    /// Top-level menu entry. BuildSidebarSections creates sections only for active and visible
    /// entries, and IsVisible, IsActive and Permission are checked again at render time.
    /// </summary>
    private sealed record MenuSection(
        string Id,
        string Title,
        string Icon,
        IReadOnlyList<MenuNode> Items,
        string? Permission = null,
        bool IsVisible = true,
        bool IsActive = true);

    /// <summary>
    /// Menu entry below a section. Route may be null for a grouping node, which is shown only while
    /// some child is visible.
    /// </summary>
    private sealed record MenuNode(
        string Id,
        string Title,
        string? Route,
        string Icon,
        IReadOnlyList<MenuNode> Children,
        string? Permission = null,
        bool IsVisible = true,
        bool IsActive = true)
    {
        /// <summary>
        /// Shorthand for a leaf node with no children, no permission and both flags true.
        /// </summary>
        public MenuNode(string id, string title, string? route, string icon)
            : this(id, title, route, icon, Array.Empty<MenuNode>())
        {
        }
    }

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer can diff successive renders; conditional
    /// blocks keep their numbers whether or not they are emitted. Authenticated users get the
    /// sidebar, top chrome, help drawer, voice dialog and navigation lock; guests get only the head
    /// tags, the content area and the error banner.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<SeoHead>(0);
        builder.AddComponentParameter(1, "Title", "BelbeTros365 workspace");
        builder.AddComponentParameter(2, "Description", "Sign in to operate BelbeTros365 school management workflows.");
        builder.AddComponentParameter(3, "Robots", "noindex, nofollow");
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\n\n");
        builder.OpenElement(5, "div");
        // Example: a signed-in user with the sidebar collapsed gets "app-shell authenticated
        // sidebar-collapsed". A guest gets "app-shell guest " whatever sidebarCollapsed holds.
        builder.AddAttribute(6, "class", "app-shell " + (ApiClient.IsAuthenticated ? "authenticated" : "guest") + " " + (ApiClient.IsAuthenticated && sidebarCollapsed ? "sidebar-collapsed" : string.Empty));
        if (ApiClient.IsAuthenticated)
            RenderSidebar(builder, 7);
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "app-main");
        if (ApiClient.IsAuthenticated)
            RenderChrome(builder, 10);
        RenderContent(builder, 11);
        builder.CloseElement();
        builder.CloseElement();
        if (ApiClient.IsAuthenticated)
        {
            builder.OpenComponent<ContextualHelpDrawer>(12);
            builder.AddComponentParameter(13, "IsOpen", helpOpen);
            builder.AddComponentParameter(14, "Topic", CurrentHelpTopic);
            builder.AddComponentParameter(15, "CurrentRoute", CurrentRoute);
            builder.AddComponentParameter(16, "OnClose", EventCallback.Factory.Create(this, CloseHelp));
            builder.CloseComponent();
            builder.AddMarkupContent(17, "\n");
            builder.OpenComponent<VoiceCommandDialog>(18);
            builder.CloseComponent();
            builder.AddMarkupContent(19, "\n");
            builder.OpenComponent<NavigationLock>(20);
            // While any tab has unsaved changes, an external navigation asks the browser to
            // confirm. Nothing is asked while all tabs are clean.
            builder.AddComponentParameter(21, "ConfirmExternalNavigation", TabState.HasDirtyTabs);
            builder.CloseComponent();
        }
        // The blazor-error-ui element is the container revealed by Blazor's standard
        // unhandled-error handling. It is rendered for guests too.
        builder.AddMarkupContent(22, "<div id=\"blazor-error-ui\" data-nosnippet>\n    An unhandled error has occurred.\n    <a href=\".\" class=\"reload\">Reload</a>\n    <span class=\"dismiss\">🗙</span></div>");
    }

    /// <summary>
    /// OpenRegion gives this helper its own sequence number space, so it can number from 0 without
    /// clashing with the caller.
    /// </summary>
    private void RenderSidebar(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "aside");
        builder.AddAttribute(1, "class", "app-sidebar");
        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "class", "sidebar-close");
        // This close button toggles rather than closes: it flips sidebarCollapsed exactly as the
        // top-bar toggle does.
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSidebar));
        builder.AddAttribute(5, "aria-label", "Close sidebar menu");
        builder.AddAttribute(6, "title", "Close menu");
        builder.AddContent(7, "×");
        builder.CloseElement();
        builder.AddMarkupContent(8, "\n");
        builder.AddMarkupContent(9, "<div class=\"brand-block\" aria-label=\"LanreZo\"><a class=\"vendor-logo\" href=\"https://lanrezo.example/\" target=\"_blank\" rel=\"noopener\" title=\"LanreZo\"><img src=\"/product-media/lanrezo-logo-relay.png\" alt=\"LanreZo logo\"></a></div>\n\n");

        builder.OpenElement(10, "label");
        builder.AddAttribute(11, "class", "sidebar-search");
        builder.AddMarkupContent(12, "<i class=\"bi bi-search\" aria-hidden=\"true\"></i>\n");
        builder.OpenElement(13, "input");
        builder.AddAttribute(14, "type", "search");
        builder.AddAttribute(15, "placeholder", "Search forms and reports");
        builder.AddAttribute(16, "aria-label", "Search forms and reports");
        // These three calls are the expanded form of binding the input on the oninput event.
        // menuSearch is written on each keystroke, and SetUpdatesAttributeName tells the renderer
        // that the browser changes value itself.
        builder.AddAttribute(17, "value", BindConverter.FormatValue(menuSearch));
        builder.AddAttribute(18, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => menuSearch = value, menuSearch));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        // The clear button exists only while the search text is non-blank.
        if (!string.IsNullOrWhiteSpace(menuSearch))
        {
            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "type", "button");
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearMenuSearch));
            builder.AddAttribute(22, "aria-label", "Clear navigation search");
            builder.AddAttribute(23, "title", "Clear search");
            builder.AddMarkupContent(24, "<i class=\"bi bi-x-lg\" aria-hidden=\"true\"></i>");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(25, "\n\n");

        builder.OpenElement(26, "nav");
        builder.AddAttribute(27, "class", "side-nav");
        // Every section reuses sequence 28 inside the loop. Each section opens its own region, so
        // its inner numbers stay separate.
        foreach (var section in SidebarSections)
            RenderSidebarSection(builder, 28, section);
        builder.CloseElement();
        builder.AddMarkupContent(29, "\n");

        builder.OpenElement(30, "footer");
        builder.AddAttribute(31, "class", "sidebar-footer");
        builder.OpenElement(32, "button");
        builder.AddAttribute(33, "class", "sidebar-help");
        builder.AddAttribute(34, "type", "button");
        builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenHelp));
        builder.AddAttribute(36, "aria-haspopup", "dialog");
        builder.AddAttribute(37, "aria-expanded", helpOpen);
        // The tooltip and the caption both use the current page title, for example "Help for Fee
        // Records" on fees/records.
        builder.AddAttribute(38, "title", "Help for " + CurrentPageTitle);
        builder.AddMarkupContent(39, "<span class=\"menu-icon\"><i class=\"bi bi-question-circle\" aria-hidden=\"true\"></i></span>\n");
        builder.OpenElement(40, "span");
        builder.AddMarkupContent(41, "<strong>Help</strong>");
        builder.OpenElement(42, "small");
        builder.AddContent(43, CurrentPageTitle);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(44, "\n<i class=\"bi bi-chevron-right menu-chevron\" aria-hidden=\"true\"></i>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The whole section is hidden when it is inactive, invisible or not permitted, or when no
    /// items remain after the visibility and search filters.
    /// </summary>
    private void RenderSidebarSection(RenderTreeBuilder builder, int sequence, MenuSection section)
    {
        if (!section.IsActive || !section.IsVisible || !HasConfiguredPermission(section.Permission))
            return;

        var items = GetVisibleMenuItems(section.Items);
        if (items.Count == 0)
            return;

        // Expansion is computed from the filtered items, so an active page hidden by the search
        // does not force the section open.
        var expanded = IsSectionExpanded(section.Id, items);
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "menu-group " + (expanded ? "expanded" : "collapsed"));
        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "class", "menu-group-toggle");
        // The lambda captures this section's id, so each header toggles only its own entry in
        // collapsedSections.
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleSection(section.Id)));
        builder.AddAttribute(6, "aria-expanded", expanded);
        builder.OpenElement(7, "h4");
        builder.OpenElement(8, "i");
        builder.AddAttribute(9, "class", "bi " + (expanded ? "bi-folder2-open" : "bi-folder2"));
        builder.AddAttribute(10, "aria-hidden", "true");
        builder.CloseElement();
        builder.AddContent(11, section.Title);
        builder.CloseElement();
        builder.AddMarkupContent(12, "\n");
        builder.OpenElement(13, "i");
        builder.AddAttribute(14, "class", "bi " + (expanded ? "bi-chevron-down" : "bi-chevron-right") + " menu-group-chevron");
        builder.AddAttribute(15, "aria-hidden", "true");
        builder.CloseElement();
        builder.CloseElement();
        // A collapsed section renders only its header; the items are not emitted at all.
        if (expanded)
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "menu-group-body");
            foreach (var item in items)
                RenderSidebarNode(builder, 18, item);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// A node with visible children becomes a toggle button over a submenu list. A node without
    /// visible children but with a route becomes a single link. A node with neither emits nothing.
    /// </summary>
    private void RenderSidebarNode(RenderTreeBuilder builder, int sequence, MenuNode item)
    {
        var active = !string.IsNullOrWhiteSpace(item.Route) && IsMenuItemActive(item.Route);
        // Children pass the same visibility and search filter as their parent. If a parent's own
        // title matches the search but none of its children do, it shows as a plain link when it
        // has a route, or not at all.
        var children = item.Children.Where(NodeIsVisible).ToList();

        builder.OpenRegion(sequence);
        if (children.Count > 0)
        {
            var expanded = IsNodeExpanded(item);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            // The parent is marked active only when its own route is the current page; the active
            // state of its children is not considered here.
            builder.AddAttribute(2, "class", "menu-item menu-parent " + (active ? "active" : null));
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleNode(item.Id)));
            builder.AddAttribute(4, "aria-expanded", expanded);
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "menu-icon");
            builder.OpenElement(7, "i");
            builder.AddAttribute(8, "class", "bi " + (expanded ? "bi-folder2-open" : "bi-folder2"));
            builder.AddAttribute(9, "aria-hidden", "true");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(10, "\n");
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "menu-label");
            builder.AddContent(13, item.Title);
            builder.CloseElement();
            builder.AddMarkupContent(14, "\n");
            builder.OpenElement(15, "i");
            builder.AddAttribute(16, "class", "bi " + (expanded ? "bi-chevron-down" : "bi-chevron-right") + " menu-chevron");
            builder.AddAttribute(17, "aria-hidden", "true");
            builder.CloseElement();
            builder.CloseElement();
            if (expanded)
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "submenu-list");
                foreach (var child in children)
                    RenderSidebarLink(builder, 20, child, "submenu-item", showChevron: false);
                builder.CloseElement();
            }
        }
        else if (!string.IsNullOrWhiteSpace(item.Route))
        {
            RenderSidebarLink(builder, 21, item, "menu-item", showChevron: true);
        }
        builder.CloseRegion();
    }

    /// <summary>
    /// Chooses between a normal link and a locked link. A node without a route takes the normal
    /// branch. A routed node whose longest license prefix is inactive links to
    /// /settings/available-modules instead of its own route.
    /// </summary>
    private void RenderSidebarLink(RenderTreeBuilder builder, int sequence, MenuNode node, string cssClass, bool showChevron)
    {
        var active = !string.IsNullOrWhiteSpace(node.Route) && IsMenuItemActive(node.Route);

        builder.OpenRegion(sequence);
        if (string.IsNullOrWhiteSpace(node.Route) || IsRouteLicensed(node.Route))
        {
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "class", cssClass + " " + (active ? "active" : null));
            builder.AddAttribute(2, "href", node.Route);
            builder.AddAttribute(3, "aria-current", active ? "page" : null);
            // Clicking any sidebar link, locked or not, sets sidebarCollapsed to false.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseMobileSidebar));
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "menu-icon");
            builder.OpenElement(7, "i");
            // When the stored icon is missing or generic, the icon falls back to keywords in the
            // title and route; see ResolveSidebarIcon.
            builder.AddAttribute(8, "class", "bi " + ResolveSidebarIcon(node.Icon, node.Title, node.Route));
            builder.AddAttribute(9, "aria-hidden", "true");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(10, "\n");
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "menu-label");
            builder.AddContent(13, node.Title);
            builder.CloseElement();
            if (showChevron)
                builder.AddMarkupContent(14, "\n<i class=\"bi bi-chevron-right menu-chevron\" aria-hidden=\"true\"></i>");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(15, "a");
            builder.AddAttribute(16, "class", cssClass + " locked");
            builder.AddAttribute(17, "href", "/settings/available-modules");
            builder.AddAttribute(18, "title", "Subscribe to unlock");
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseMobileSidebar));
            builder.AddMarkupContent(20, "<span class=\"menu-icon\"><i class=\"bi bi-lock-fill\" aria-hidden=\"true\"></i></span>\n");
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "menu-label");
            builder.AddContent(23, node.Title);
            builder.CloseElement();
            if (showChevron)
                builder.AddMarkupContent(24, "\n<i class=\"bi bi-lock menu-chevron\" aria-hidden=\"true\"></i>");
            builder.CloseElement();
        }
        builder.CloseRegion();
    }

    /// <summary>
    /// Top chrome, in order: a title bar with the sidebar toggle and school brand, the action
    /// buttons, a dropdown menu built from the same sections as the sidebar, and the workspace
    /// tabs.
    /// </summary>
    private void RenderChrome(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "app-chrome");
        builder.OpenElement(2, "header");
        builder.AddAttribute(3, "class", "app-topbar");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "topbar-title-wrap");
        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "class", "sidebar-toggle");
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSidebar));
        builder.AddAttribute(9, "aria-label", "Toggle sidebar menu");
        builder.AddAttribute(10, "title", "Toggle menu");
        builder.AddMarkupContent(11, "<span></span><span></span><span></span>");
        builder.CloseElement();
        builder.AddMarkupContent(12, "\n");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "topbar-school");
        builder.OpenComponent<SchoolBrand>(15);
        builder.AddComponentParameter(16, "Class", "topbar-school-name");
        // The brand subtitle acts as a breadcrumb, for example "Home / Fee Records", and
        // PreferProvidedSubtitle is passed as true with it.
        builder.AddComponentParameter(17, "Subtitle", "Home / " + CurrentPageTitle);
        builder.AddComponentParameter(18, "PreferProvidedSubtitle", true);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(19, "\n");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "topbar-actions");
        // Only trial sessions get the Trial Journey shortcut.
        if (ApiClient.IsTrialSession)
        {
            builder.OpenComponent<NavLink>(22);
            builder.AddComponentParameter(23, "class", "topbar-journey");
            builder.AddComponentParameter(24, "href", "/trial-journey");
            builder.AddComponentParameter(25, "title", "Open the 21-module trial journey");
            builder.AddAttribute(26, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(0, "<i class=\"bi bi-signpost-split\" aria-hidden=\"true\"></i>\n");
                content.AddMarkupContent(1, "<span>Trial Journey</span>");
            }));
            builder.CloseComponent();
        }
        if (VoiceSession.Context is not null)
        {
            builder.OpenComponent<VoiceCommandButton>(27);
            builder.AddComponentParameter(28, "Compact", true);
            builder.AddComponentParameter(29, "Title", "Voice command for this form");
            builder.CloseComponent();
        }
        // Shown only while impersonating; clicking it runs ReturnToSuperAdminAsync.
        if (ApiClient.IsImpersonating)
        {
            builder.OpenElement(30, "button");
            builder.AddAttribute(31, "class", "btn btn-warning btn-sm");
            builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReturnToSuperAdminAsync));
            builder.AddAttribute(33, "disabled", returningToSuperAdmin);
            builder.AddAttribute(34, "title", "End this test session");
            builder.AddMarkupContent(35, "<i class=\"bi bi-arrow-return-left\" aria-hidden=\"true\"></i> ");
            builder.AddContent(36, returningToSuperAdmin ? "Returning..." : "Return to Super Admin");
            builder.CloseElement();
        }
        if (CanViewNotices)
            RenderNoticeControl(builder, 37);
        // The user control is rendered for every authenticated user, unlike the notice bell, which
        // depends on access to /notices/records.
        RenderUserControl(builder, 38);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(39, "\n");

        builder.OpenElement(40, "nav");
        builder.AddAttribute(41, "class", "topbar-menu");
        builder.AddAttribute(42, "aria-label", "Component menu");
        // Top-bar sections open no region; each dropdown is keyed by section id instead.
        foreach (var section in TopbarSections)
            RenderTopbarSection(builder, section);
        builder.CloseElement();
        // While a dropdown is open, an extra dismiss button is emitted; clicking it clears both
        // the open dropdown id and the open flyout id.
        if (openTopbarMenuId is not null)
        {
            builder.OpenElement(43, "button");
            builder.AddAttribute(44, "type", "button");
            builder.AddAttribute(45, "class", "topbar-menu-dismiss");
            builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseTopbarMenu));
            builder.AddAttribute(47, "aria-label", "Close module menu");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(48, "\n");
        builder.OpenComponent<WorkspaceTabs>(49);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Bell button and, while open, a popover with the notices held in recentNotices and a link to
    /// the full notice list.
    /// </summary>
    private void RenderNoticeControl(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "notice-control");
        builder.OpenElement(2, "button");
        // The has-unread class and the count badge both depend on unreadNoticeCount being above
        // zero.
        builder.AddAttribute(3, "class", "notice-bell " + (unreadNoticeCount > 0 ? "has-unread" : null));
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleNoticePanelAsync));
        builder.AddAttribute(5, "aria-label", "Notice board, " + unreadNoticeCount + " unread");
        builder.AddAttribute(6, "title", "Notice board");
        builder.AddMarkupContent(7, "<i class=\"bi bi-bell-fill\" aria-hidden=\"true\"></i>");
        if (unreadNoticeCount > 0)
        {
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "notice-count");
            // The badge shows at most two digits: 7 shows "7", 99 shows "99" and 120 shows "99+".
            // The aria-label still carries the exact count.
            builder.AddContent(10, unreadNoticeCount > 99 ? "99+" : unreadNoticeCount.ToString());
            builder.CloseElement();
        }
        builder.CloseElement();

        if (noticePanelOpen)
        {
            builder.OpenElement(11, "section");
            builder.AddAttribute(12, "class", "notice-popover");
            builder.AddAttribute(13, "aria-label", "Recent notices");
            builder.OpenElement(14, "header");
            builder.OpenElement(15, "div");
            builder.AddMarkupContent(16, "<strong>Notice board</strong>");
            builder.OpenElement(17, "small");
            builder.AddContent(18, unreadNoticeCount);
            builder.AddContent(19, " unread");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(20, "button");
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleNoticePanelAsync));
            builder.AddAttribute(22, "aria-label", "Close notices");
            builder.AddMarkupContent(23, "<i class=\"bi bi-x-lg\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(24, "\n");

            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "notice-popover-list");
            // With no notices the empty message is shown, and the loop below renders nothing.
            if (recentNotices.Count == 0)
            {
                builder.AddMarkupContent(27, "<div class=\"notice-popover-empty\"><i class=\"bi bi-check2-circle\"></i><span>No active notices</span></div>");
            }
            foreach (var notice in recentNotices)
            {
                builder.OpenElement(28, "button");
                builder.AddAttribute(29, "class", "notice-preview " + (!notice.IsRead ? "unread" : null));
                // Clicking a preview marks it seen if it is unread and then opens the notice list
                // page.
                builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenNoticeAsync(notice)));
                builder.AddMarkupContent(31, "<span class=\"preview-marker\"></span>\n");
                builder.OpenElement(32, "span");
                builder.OpenElement(33, "strong");
                builder.AddContent(34, notice.Title);
                builder.CloseElement();
                builder.OpenElement(35, "small");
                builder.AddContent(36, notice.AudienceLabel);
                builder.AddMarkupContent(37, " · ");
                // PublishStart is nullable; a null value adds no text after the separator.
                builder.AddContent(38, notice.PublishStart?.ToString("dd MMM, h:mm tt"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(39, "\n");

            builder.OpenComponent<NavLink>(40);
            builder.AddComponentParameter(41, "class", "notice-popover-footer");
            builder.AddComponentParameter(42, "href", "/notices/records");
            builder.AddComponentParameter(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseNoticePanel));
            builder.AddAttribute(44, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(0, "View all notices <i class=\"bi bi-arrow-right\"></i>");
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// A button with avatar, name and roles, plus a drop-down holding the user's identity and the
    /// logout item.
    /// </summary>
    private void RenderUserControl(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "user-control");
        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "class", "topbar-user");
        builder.AddAttribute(4, "type", "button");
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleUserMenu));
        builder.AddAttribute(6, "aria-haspopup", "menu");
        builder.AddAttribute(7, "aria-expanded", userMenuOpen);
        builder.AddAttribute(8, "title", "Open user menu");
        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "user-avatar");
        builder.AddContent(11, UserInitial);
        builder.CloseElement();
        builder.AddMarkupContent(12, "\n");
        builder.OpenElement(13, "span");
        builder.AddAttribute(14, "class", "user-summary");
        builder.OpenElement(15, "strong");
        builder.AddContent(16, ApiClient.Session?.DisplayName);
        builder.CloseElement();
        builder.OpenElement(17, "small");
        // Roles are joined with commas, so Admin and Teacher show as "Admin, Teacher". With no
        // session the line is empty.
        builder.AddContent(18, string.Join(", ", ApiClient.Session?.Roles ?? Array.Empty<string>()));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(19, "\n<i class=\"bi bi-chevron-down user-chevron\" aria-hidden=\"true\"></i>");
        builder.CloseElement();

        if (userMenuOpen)
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "user-menu");
            builder.AddAttribute(22, "role", "menu");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "user-menu-identity");
            builder.OpenElement(25, "strong");
            builder.AddContent(26, ApiClient.Session?.DisplayName);
            builder.CloseElement();
            builder.OpenElement(27, "small");
            builder.AddContent(28, ApiClient.Session?.Username);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(29, "\n");
            builder.OpenElement(30, "button");
            builder.AddAttribute(31, "type", "button");
            builder.AddAttribute(32, "role", "menuitem");
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LogoutAsync));
            builder.AddAttribute(34, "disabled", loggingOut);
            builder.AddMarkupContent(35, "<i class=\"bi bi-box-arrow-right\" aria-hidden=\"true\"></i>\n");
            builder.OpenElement(36, "span");
            builder.AddContent(37, loggingOut ? "Logging out..." : "Log out");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// One dropdown per section. The section is highlighted when any item or descendant, visible or
    /// not, matches the current route. Only items passing NodeIsVisibleForChrome are listed, so the
    /// sidebar search text never filters the top bar.
    /// </summary>
    private void RenderTopbarSection(RenderTreeBuilder builder, MenuSection section)
    {
        var active = section.Items.Any(IsTopbarItemActive);
        var open = string.Equals(openTopbarMenuId, section.Id, StringComparison.Ordinal);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "topbar-drop " + (open ? "open" : null) + " " + (active ? "active" : null));
        // The key makes the diff match each dropdown element by section id rather than by
        // position.
        builder.SetKey(section.Id);
        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "class", "topbar-menu-item");
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleTopbarMenu(section.Id)));
        builder.AddAttribute(6, "aria-expanded", open);
        builder.AddAttribute(7, "aria-haspopup", "true");
        builder.AddAttribute(8, "title", section.Title);
        builder.AddAttribute(9, "aria-label", section.Title);
        builder.OpenElement(10, "i");
        builder.AddAttribute(11, "class", "bi " + section.Icon);
        builder.AddAttribute(12, "aria-hidden", "true");
        builder.CloseElement();
        builder.AddMarkupContent(13, "\n");
        builder.OpenElement(14, "span");
        builder.AddContent(15, section.Title);
        builder.CloseElement();
        builder.AddMarkupContent(16, "\n<i class=\"bi bi-chevron-down topbar-drop-caret\" aria-hidden=\"true\"></i>");
        builder.CloseElement();
        if (open)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "topbar-drop-panel");
            builder.AddAttribute(19, "role", "menu");
            foreach (var item in section.Items.Where(NodeIsVisibleForChrome))
                RenderTopbarItem(builder, 20, item);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// A parent with visible children becomes a flyout opened by hover or click. A leaf with a
    /// route becomes a single link. Anything else emits nothing.
    /// </summary>
    private void RenderTopbarItem(RenderTreeBuilder builder, int sequence, MenuNode item)
    {
        var children = item.Children.Where(NodeIsVisibleForChrome).ToList();

        builder.OpenRegion(sequence);
        if (children.Count > 0)
        {
            // Only one flyout is open at a time, identified by openTopbarSubmenuId.
            var submenuOpen = string.Equals(openTopbarSubmenuId, item.Id, StringComparison.Ordinal);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "topbar-drop-submenu " + (submenuOpen ? "open" : null));
            // Hover only opens the flyout, while the click handler below toggles it, so it can
            // also be opened and closed without hovering.
            builder.AddAttribute(2, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenTopbarSubmenu(item.Id)));
            builder.OpenElement(3, "button");
            builder.AddAttribute(4, "type", "button");
            builder.AddAttribute(5, "class", "topbar-drop-item topbar-drop-parent " + (IsTopbarItemActive(item) ? "active" : null));
            builder.AddAttribute(6, "role", "menuitem");
            builder.AddAttribute(7, "aria-haspopup", "true");
            builder.AddAttribute(8, "aria-expanded", submenuOpen);
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleTopbarSubmenu(item.Id)));
            builder.OpenElement(10, "i");
            builder.AddAttribute(11, "class", "bi " + IconName(item.Icon));
            builder.AddAttribute(12, "aria-hidden", "true");
            builder.CloseElement();
            builder.AddMarkupContent(13, "\n");
            builder.OpenElement(14, "span");
            builder.AddContent(15, item.Title);
            builder.CloseElement();
            builder.AddMarkupContent(16, "\n<i class=\"bi bi-chevron-right topbar-sub-caret\" aria-hidden=\"true\"></i>");
            builder.CloseElement();
            builder.AddMarkupContent(17, "\n");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "topbar-drop-flyout");
            builder.AddAttribute(20, "role", "menu");
            // A parent with its own route gets an extra "Overview" link first, unless that route
            // is a module dashboard route.
            if (!string.IsNullOrWhiteSpace(item.Route) && !ModuleDashboardCatalog.IsModuleDashboardRoute(item.Route))
                RenderTopbarLink(builder, 21, item.Route, item.Icon, "Overview");
            foreach (var child in children)
            {
                // Only routed children are linked; grandchildren are not drawn in the flyout.
                if (!string.IsNullOrWhiteSpace(child.Route))
                    RenderTopbarLink(builder, 22, child.Route, child.Icon, child.Title);
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (!string.IsNullOrWhiteSpace(item.Route))
        {
            RenderTopbarLink(builder, 23, item.Route, item.Icon, item.Title);
        }
        builder.CloseRegion();
    }

    /// <summary>
    /// Same locked or unlocked choice as the sidebar link, with top-bar classes. Both variants
    /// close the dropdown on click, and blank icons fall back through IconName.
    /// </summary>
    private void RenderTopbarLink(RenderTreeBuilder builder, int sequence, string route, string? icon, string title)
    {
        builder.OpenRegion(sequence);
        if (IsRouteLicensed(route))
        {
            builder.OpenElement(0, "a");
            builder.AddAttribute(1, "class", "topbar-drop-item " + (IsMenuItemActive(route) ? "active" : null));
            builder.AddAttribute(2, "href", route);
            builder.AddAttribute(3, "role", "menuitem");
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseTopbarMenu));
            builder.OpenElement(5, "i");
            builder.AddAttribute(6, "class", "bi " + IconName(icon));
            builder.AddAttribute(7, "aria-hidden", "true");
            builder.CloseElement();
            builder.AddMarkupContent(8, "\n");
            builder.OpenElement(9, "span");
            builder.AddContent(10, title);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(11, "a");
            builder.AddAttribute(12, "class", "topbar-drop-item locked");
            builder.AddAttribute(13, "href", "/settings/available-modules");
            builder.AddAttribute(14, "title", "Subscribe to unlock");
            builder.AddAttribute(15, "role", "menuitem");
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseTopbarMenu));
            builder.AddMarkupContent(17, "<i class=\"bi bi-lock-fill\" aria-hidden=\"true\"></i>\n");
            builder.OpenElement(18, "span");
            builder.AddContent(19, title);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseRegion();
    }

    /// <summary>
    /// Content area, in order: loading indicator, session-switch error, trial-journey return bar,
    /// implementation coach bar, then the routed page body.
    /// </summary>
    private void RenderContent(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "main");
        builder.AddAttribute(1, "class", "app-content");
        if (LoadingState.IsVisible)
        {
            builder.AddMarkupContent(2, "<div class=\"workspace-loading-indicator\" role=\"status\" aria-live=\"polite\" aria-label=\"Loading\"><span class=\"global-loading-spinner\" aria-hidden=\"true\"></span>\n<span>Loading...</span></div>");
        }
        if (!string.IsNullOrWhiteSpace(sessionSwitchError))
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "alert alert-danger");
            builder.AddAttribute(5, "role", "alert");
            builder.AddContent(6, sessionSwitchError);
            builder.CloseElement();
        }
        // The return bar needs a trial session, an active return target and a location away from
        // the trial-journey pages.
        if (ShowJourneyReturn)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "journey-return-bar");
            builder.AddAttribute(9, "role", "region");
            builder.AddAttribute(10, "aria-label", "Return to trial journey");
            builder.OpenElement(11, "div");
            builder.AddMarkupContent(12, "<span>Trial journey</span>\n");
            builder.OpenElement(13, "strong");
            builder.AddContent(14, "You are in ");
            builder.AddContent(15, JourneyReturn.WorkItemTitle);
            builder.CloseElement();
            builder.AddMarkupContent(16, "\n");
            builder.OpenElement(17, "p");
            builder.AddContent(18, "Return to ");
            builder.AddContent(19, JourneyReturn.ModuleTitle);
            builder.AddContent(20, " when you finish this form.");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(21, "\n");
            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "type", "button");
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReturnToJourney));
            builder.AddContent(25, "Return to journey");
            builder.CloseElement();
            builder.CloseElement();
        }
        // The coach bar is hidden on /implement pages.
        if (ShowImplementerCoach)
            RenderImplementerCoach(builder, 26);
        // Body is the routed page handed to this layout.
        builder.AddContent(27, Body);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Pending prerequisites are computed once here and reused for the links, the disabled state
    /// and the tooltip of Mark done.
    /// </summary>
    private void RenderImplementerCoach(RenderTreeBuilder builder, int sequence)
    {
        var pending = ImplementerCoachPendingPrerequisites;

        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "impl-coach-bar");
        builder.AddAttribute(2, "role", "region");
        builder.AddAttribute(3, "aria-label", "Implementation guide");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "impl-coach-main");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "impl-coach-badge");
        builder.AddMarkupContent(8, "<i class=\"bi bi-compass\" aria-hidden=\"true\"></i>\n");
        builder.AddContent(9, ImplementerCoach.TrackTitle);
        builder.AddMarkupContent(10, " · ");
        builder.AddContent(11, ImplementerCoach.StepTitle);
        builder.CloseElement();
        builder.AddMarkupContent(12, "\n");
        builder.OpenElement(13, "p");
        builder.AddAttribute(14, "class", "impl-coach-title");
        builder.AddContent(15, ImplementerCoach.MainTask);
        builder.CloseElement();
        builder.AddMarkupContent(16, "\n");
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "impl-coach-why");
        builder.AddMarkupContent(19, "<span>Why this form</span>\n");
        builder.OpenElement(20, "p");
        builder.AddContent(21, ImplementerCoach.WhyThisForm);
        builder.CloseElement();
        builder.CloseElement();
        if (!string.IsNullOrWhiteSpace(ImplementerCoach.MenuPath))
        {
            builder.OpenElement(22, "p");
            builder.AddAttribute(23, "class", "impl-coach-path");
            builder.AddMarkupContent(24, "<span>Menu path</span> ");
            builder.AddContent(25, ImplementerCoach.MenuPath);
            builder.CloseElement();
        }
        if (pending.Count > 0)
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "impl-coach-prereqs");
            builder.AddMarkupContent(28, "<span>Pending prerequisites — Mark done these first</span>\n");
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "impl-coach-prereq-links");
            foreach (var (order, step) in pending)
            {
                builder.OpenComponent<NavLink>(31);
                // Each link goes to the prerequisite step in the coach's current track, so track t
                // and step s1 give /implement/t/s1. It is labelled with the step's order and
                // title.
                builder.AddComponentParameter(32, "href", "/implement/" + ImplementerCoach.TrackKey + "/" + step.StepKey);
                builder.AddAttribute(33, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(0, "em");
                    content.AddContent(1, order);
                    content.CloseElement();
                    content.AddContent(2, " ");
                    content.AddContent(3, step.Title);
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        if (!string.IsNullOrWhiteSpace(implementerCoachError))
        {
            builder.OpenElement(34, "p");
            builder.AddAttribute(35, "class", "impl-coach-error");
            builder.AddAttribute(36, "role", "alert");
            builder.AddContent(37, implementerCoachError);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(38, "\n");

        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "impl-coach-actions");
        builder.OpenComponent<NavLink>(41);
        builder.AddComponentParameter(42, "class", "impl-coach-guide");
        builder.AddComponentParameter(43, "href", ImplementerCoach.GuideRoute);
        builder.AddAttribute(44, "ChildContent", (RenderFragment)(content =>
        {
            content.AddContent(0, "Guide steps");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(45, "\n");
        builder.OpenElement(46, "button");
        builder.AddAttribute(47, "type", "button");
        builder.AddAttribute(48, "class", "impl-coach-done");
        builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CompleteImplementerCoachAsync));
        // Mark done is disabled while a completion call runs or while any prerequisite is pending.
        // CompleteImplementerCoachAsync repeats the pending check.
        builder.AddAttribute(50, "disabled", implementerCoachBusy || pending.Count > 0);
        builder.AddAttribute(51, "title", pending.Count > 0 ? "Mark done prerequisites first" : null);
        builder.AddContent(52, "Mark done");
        builder.CloseElement();
        // When a next-step route exists the button goes there; otherwise it finishes by going to
        // the track route. Both paths clear the coach before navigating.
        if (!string.IsNullOrWhiteSpace(ImplementerCoach.NextStepRoute))
        {
            builder.OpenElement(53, "button");
            builder.AddAttribute(54, "type", "button");
            builder.AddAttribute(55, "class", "impl-coach-next");
            builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoImplementerCoachRoute(ImplementerCoach.NextStepRoute)));
            builder.AddContent(57, "Next step");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(58, "button");
            builder.AddAttribute(59, "type", "button");
            builder.AddAttribute(60, "class", "impl-coach-next");
            builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoImplementerCoachRoute(ImplementerCoach.TrackRoute)));
            builder.AddContent(62, "Finish track");
            builder.CloseElement();
        }
        builder.OpenElement(63, "button");
        builder.AddAttribute(64, "type", "button");
        builder.AddAttribute(65, "class", "impl-coach-dismiss");
        builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DismissImplementerCoach));
        builder.AddAttribute(67, "title", "Hide coach");
        builder.AddAttribute(68, "aria-label", "Hide coach");
        builder.AddMarkupContent(69, "×");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// True only for an authenticated session whose roles or permissions grant /notices/records. It
    /// gates the bell, the polling loop and every refresh.
    /// </summary>
    private bool CanViewNotices =>
        ApiClient.IsAuthenticated &&
        RoleAccessMatrix.CanAccessRoute("/notices/records", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);

    /// <summary>
    /// Same route-access test, applied to /implement.
    /// </summary>
    private bool CanOpenImplementer =>
        ApiClient.IsAuthenticated &&
        RoleAccessMatrix.CanAccessRoute("/implement", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);

    /// <summary>
    /// The current location is normalised to a leading-slash path without query, fragment or
    /// trailing slash. For example, trial-journey/abc/?x=1 becomes /trial-journey/abc, which passes
    /// the prefix test; trial-journeys would not.
    /// </summary>
    private bool IsOnJourneyPage
    {
        get
        {
            var path = "/" + Navigation.ToBaseRelativePath(Navigation.Uri)
                .Split('?', '#')[0]
                .Trim('/');
            return path.Equals("/trial-journey", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/trial-journey/", StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// The return bar needs a trial session, a return target that is active and a location away
    /// from the journey pages.
    /// </summary>
    private bool ShowJourneyReturn =>
        ApiClient.IsTrialSession && JourneyReturn.IsActive && !IsOnJourneyPage;

    /// <summary>
    /// Same normalisation as IsOnJourneyPage, tested against /implement and its sub-paths.
    /// </summary>
    private bool IsOnImplementerPage
    {
        get
        {
            var path = "/" + Navigation.ToBaseRelativePath(Navigation.Uri)
                .Split('?', '#')[0]
                .Trim('/');
            return path.Equals("/implement", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/implement/", StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// The coach shows only while the coach state is active, the user is off the guide pages and
    /// the user is signed in.
    /// </summary>
    private bool ShowImplementerCoach =>
        ImplementerCoach.IsActive && !IsOnImplementerPage && ApiClient.IsAuthenticated;

    /// <summary>
    /// Prerequisites still open for the current step, as (order, step) pairs from the catalog. The
    /// hub's track is matched by key ignoring case, and null steps are passed when the hub lacks
    /// that track. Without a hub or an active coach the list is empty, which leaves Mark done
    /// enabled.
    /// </summary>
    private IReadOnlyList<(int Order, ImplementerStepDefinition Step)> ImplementerCoachPendingPrerequisites =>
        ImplementerCoach.IsActive && implementerCoachHub is not null
            ? ImplementerTrackCatalog.GetPendingPrerequisiteSteps(
                ImplementerCoach.TrackKey,
                ImplementerCoach.StepKey,
                implementerCoachHub.Tracks.FirstOrDefault(item => item.TrackKey.Equals(ImplementerCoach.TrackKey, StringComparison.OrdinalIgnoreCase))?.Steps)
            : Array.Empty<(int, ImplementerStepDefinition)>();

    /// <summary>
    /// The help topic is resolved from the base-relative path, including any query string.
    /// </summary>
    private HelpTopic CurrentHelpTopic =>
        ContextualHelpCatalog.Resolve(Navigation.ToBaseRelativePath(Navigation.Uri));

    /// <summary>
    /// Example: fees/records/?q=1#top gives /fees/records, and an empty relative path gives "/".
    /// </summary>
    private string CurrentRoute =>
        "/" + Navigation.ToBaseRelativePath(Navigation.Uri)
            .Split('?', '#')[0]
            .Trim('/');

    /// <summary>
    /// Unlike CurrentRoute, the query is kept so that query variants are tracked as different
    /// routes. For example, fees/entry?workflow=receive gives /fees/entry?workflow=receive; only
    /// the fragment is removed, and only leading slashes are trimmed.
    /// </summary>
    private string CurrentTabRoute =>
        "/" + Navigation.ToBaseRelativePath(Navigation.Uri).Split('#')[0].TrimStart('/');

    /// <summary>
    /// The three query-aware titles are tried first. Otherwise the base-relative path, without
    /// query or fragment, is matched top to bottom and the first arm wins. Where arms overlap,
    /// exact matches come before broader prefixes: master-data/products hits "Products" before the
    /// master-data/ prefix. For implement/abc/def, the second path segment abc is looked up as a
    /// track key. Unknown paths get a generic workspace title.
    /// </summary>
    private string CurrentPageTitle =>
        AccountingViewTitle ?? TimetableViewTitle ?? FeeWorkflowTitle ??
        Navigation.ToBaseRelativePath(Navigation.Uri).Split('?', '#')[0] switch
        {
            "" => "Dashboard hub",
            var route when route.Equals("app", StringComparison.OrdinalIgnoreCase) => "Dashboard hub",
            var route when route.Equals("app/overview", StringComparison.OrdinalIgnoreCase) => "School Overview",
            var route when route.Equals("master-data", StringComparison.OrdinalIgnoreCase) => "Master Data Dashboard",
            var route when route.Equals("master-data/teacher-registration", StringComparison.OrdinalIgnoreCase) => "Teacher Registration",
            var route when route.Equals("master-data/products", StringComparison.OrdinalIgnoreCase) => "Products",
            var route when route.StartsWith("master-data/", StringComparison.OrdinalIgnoreCase) => "Master Data",
            var route when route.StartsWith("admissions/inquiries", StringComparison.OrdinalIgnoreCase) => "Student Inquiries Workspace",
            var route when route.StartsWith("admissions/reports", StringComparison.OrdinalIgnoreCase) => "Admission Reports",
            var route when route.Equals("admissions", StringComparison.OrdinalIgnoreCase) => "Admissions Dashboard",
            var route when route.StartsWith("fees/entry", StringComparison.OrdinalIgnoreCase) => "Fee Management",
            var route when route.StartsWith("fees/records", StringComparison.OrdinalIgnoreCase) => "Fee Records",
            var route when route.StartsWith("fees/setup", StringComparison.OrdinalIgnoreCase) => "Fee Structure",
            var route when route.StartsWith("fees/reports", StringComparison.OrdinalIgnoreCase) => "Fee Reports",
            var route when route.StartsWith("fees/invoice-batches", StringComparison.OrdinalIgnoreCase) => "Invoice Batch Breakup",
            var route when route.Equals("fees", StringComparison.OrdinalIgnoreCase) => "Fees Dashboard",
            var route when route.StartsWith("finance/accounting/workspace", StringComparison.OrdinalIgnoreCase) => "Accounting Workspace",
            var route when route.StartsWith("finance/accounting/periods", StringComparison.OrdinalIgnoreCase) => "Accounting Periods",
            var route when route.StartsWith("finance/accounting/posting-profiles", StringComparison.OrdinalIgnoreCase) => "Posting Profiles",
            var route when route.StartsWith("finance/accounting/reports", StringComparison.OrdinalIgnoreCase) => "Accounting Reports",
            var route when route.Equals("finance/accounting", StringComparison.OrdinalIgnoreCase) => "Accounting Dashboard",
            var route when route.StartsWith("finance/approval-policies", StringComparison.OrdinalIgnoreCase) => "Finance Approval Policies",
            var route when route.StartsWith("purchase/reports", StringComparison.OrdinalIgnoreCase) => "Purchase Reports",
            var route when route.StartsWith("store/reports", StringComparison.OrdinalIgnoreCase) => "Store Reports",
            var route when route.Equals("attendance", StringComparison.OrdinalIgnoreCase) => "Attendance Dashboard",
            var route when route.StartsWith("attendance/entry", StringComparison.OrdinalIgnoreCase) => "Attendance Entry/Edit",
            var route when route.StartsWith("attendance/records", StringComparison.OrdinalIgnoreCase) => "Attendance Position",
            var route when route.StartsWith("attendance/reports", StringComparison.OrdinalIgnoreCase) => "Attendance Reports",
            var route when route.Equals("timetable", StringComparison.OrdinalIgnoreCase) => "Timetable Dashboard",
            var route when route.StartsWith("timetable/reports", StringComparison.OrdinalIgnoreCase) => "Timetable Reports",
            var route when route.StartsWith("timetable/teacher-subject-crosstab", StringComparison.OrdinalIgnoreCase) => "Teacher to Subject Crosstab",
            var route when route.StartsWith("timetable/teacher-period-crossover", StringComparison.OrdinalIgnoreCase) => "Teacher Period Crossover",
            var route when route.StartsWith("timetable/free-period-assignment", StringComparison.OrdinalIgnoreCase) => "Free Period Assignment",
            var route when route.StartsWith("timetable/entry", StringComparison.OrdinalIgnoreCase) => "Timetable Entry/Edit",
            var route when route.StartsWith("online-assessments", StringComparison.OrdinalIgnoreCase)
                || route.StartsWith("exams/online", StringComparison.OrdinalIgnoreCase) => "Online Assessments",
            var route when route.StartsWith("exams/reports", StringComparison.OrdinalIgnoreCase) => "Exam Reports",
            var route when route.StartsWith("exams/subject-eligibility", StringComparison.OrdinalIgnoreCase) => "Subject Eligibility",
            var route when route.StartsWith("exams/result-cards", StringComparison.OrdinalIgnoreCase) => "Result Cards",
            var route when route.Equals("exams", StringComparison.OrdinalIgnoreCase) => "Exam Management",
            var route when route.StartsWith("exams/manage", StringComparison.OrdinalIgnoreCase) => "Exam Operations",
            var route when route.StartsWith("exams/grading", StringComparison.OrdinalIgnoreCase) => "Marks Grading",
            var route when route.StartsWith("exams/entry", StringComparison.OrdinalIgnoreCase) => "Exam Setup",
            var route when route.StartsWith("exams/records", StringComparison.OrdinalIgnoreCase) => "Exams View/Filter",
            var route when route.StartsWith("student-transfers/entry", StringComparison.OrdinalIgnoreCase) => "Student Transfer Entry/Edit",
            var route when route.StartsWith("student-transfers/records", StringComparison.OrdinalIgnoreCase) => "Student Transfer View/Filter",
            var route when route.StartsWith("student-admin/parent", StringComparison.OrdinalIgnoreCase) => "Parents Workspace",
            var route when route.StartsWith("student-admin/onboarding/records", StringComparison.OrdinalIgnoreCase) => "Student Records",
            var route when route.StartsWith("student-admin/onboarding", StringComparison.OrdinalIgnoreCase) => "Student Registration",
            var route when route.StartsWith("student-admin/inquiry", StringComparison.OrdinalIgnoreCase) => "Student Inquiries Workspace",
            var route when route.StartsWith("student-admin/promotion", StringComparison.OrdinalIgnoreCase) => "Student Promotions Workspace",
            var route when route.StartsWith("student-admin/transfer", StringComparison.OrdinalIgnoreCase) => "Student Transfers Workspace",
            var route when route.StartsWith("entity-catalog", StringComparison.OrdinalIgnoreCase)
                || route.StartsWith("entity/", StringComparison.OrdinalIgnoreCase) => "Entity Catalog",
            var route when route.StartsWith("security/user-permissions", StringComparison.OrdinalIgnoreCase) => "User Permissions",
            var route when route.StartsWith("security/role-management", StringComparison.OrdinalIgnoreCase) => "Role Management",
            var route when route.StartsWith("security/identity-setup", StringComparison.OrdinalIgnoreCase) => "User Setup",
            var route when route.StartsWith("security/access-allocation", StringComparison.OrdinalIgnoreCase) => "Access Allocation",
            var route when route.StartsWith("security/test-users", StringComparison.OrdinalIgnoreCase) => "Test User Login",
            var route when route.StartsWith("contact-us", StringComparison.OrdinalIgnoreCase) => "Contact Us",
            var route when route.Equals("settings", StringComparison.OrdinalIgnoreCase) => "Settings Dashboard",
            var route when route.StartsWith("settings/student-code", StringComparison.OrdinalIgnoreCase) => "Student Code Settings",
            var route when route.StartsWith("settings/application-modules", StringComparison.OrdinalIgnoreCase) => "Application Modules",
            var route when route.StartsWith("settings/application-forms", StringComparison.OrdinalIgnoreCase) => "Application Forms",
            var route when route.StartsWith("settings/customers", StringComparison.OrdinalIgnoreCase) => "Customer Management",
            var route when route.StartsWith("settings/leads", StringComparison.OrdinalIgnoreCase) => "Leads Info",
            var route when route.StartsWith("trial-journey/", StringComparison.OrdinalIgnoreCase) =>
                TrialJourneyModuleCatalog.Find(route["trial-journey/".Length..])?.Title ?? "Trial Journey",
            var route when route.Equals("trial-journey", StringComparison.OrdinalIgnoreCase) => "Trial Journey",
            var route when route.StartsWith("implement/", StringComparison.OrdinalIgnoreCase) =>
                ImplementerTrackCatalog.FindTrack(route.Split('/', StringSplitOptions.RemoveEmptyEntries).ElementAtOrDefault(1))?.Title ?? "Step By Step User Guide",
            var route when route.Equals("implement", StringComparison.OrdinalIgnoreCase) => "Step By Step User Guide",
            var route when route.StartsWith("settings/marketplace-pricing", StringComparison.OrdinalIgnoreCase) => "Marketplace Pricing",
            var route when route.StartsWith("settings/sale-packages/customers", StringComparison.OrdinalIgnoreCase) => "Customer Directory",
            var route when route.StartsWith("settings/sale-packages/assignments", StringComparison.OrdinalIgnoreCase) => "Package Assignment",
            var route when route.StartsWith("settings/sale-packages/licenses", StringComparison.OrdinalIgnoreCase) => "License Issuance",
            var route when route.StartsWith("settings/sale-packages/activation", StringComparison.OrdinalIgnoreCase) => "Activate Package",
            var route when route.StartsWith("settings/sale-packages", StringComparison.OrdinalIgnoreCase) => "Package Catalog",
            var route when route.StartsWith("settings/sidebar-menu", StringComparison.OrdinalIgnoreCase) => "Sidebar Menu",
            var route when route.Equals("communication", StringComparison.OrdinalIgnoreCase) => "Communication Portal",
            var route when route.StartsWith("communication/reports", StringComparison.OrdinalIgnoreCase) => "Communication Reports",
            var route when route.StartsWith("parent-engagement", StringComparison.OrdinalIgnoreCase) => "Parent-Teacher Connect",
            var route when route.StartsWith("communication/broadcasts", StringComparison.OrdinalIgnoreCase) => "Communication Broadcasts",
            var route when route.StartsWith("communication/assignments", StringComparison.OrdinalIgnoreCase) => "Assignments & Homework",
            var route when route.StartsWith("communication/messages", StringComparison.OrdinalIgnoreCase) => "School Messages",
            var route when route.StartsWith("communication/calendar", StringComparison.OrdinalIgnoreCase) => "Communication Calendar",
            var route when route.StartsWith("communication/templates", StringComparison.OrdinalIgnoreCase) => "Communication Templates",
            var route when route.StartsWith("communication/delivery", StringComparison.OrdinalIgnoreCase) => "Delivery & Reports",
            var route when route.StartsWith("communication/settings", StringComparison.OrdinalIgnoreCase) => "Communication Settings",
            var route when route.Equals("study", StringComparison.OrdinalIgnoreCase) => "Study Materials Dashboard",
            var route when route.StartsWith("study/entry", StringComparison.OrdinalIgnoreCase) => "Study Entry/Edit",
            var route when route.StartsWith("study/records", StringComparison.OrdinalIgnoreCase) => "Study View/Filter",
            var route when route.Equals("lesson-planner", StringComparison.OrdinalIgnoreCase) => "Lesson Planner Dashboard",
            var route when route.StartsWith("lesson-planner/entry", StringComparison.OrdinalIgnoreCase) => "Lesson Plan Entry",
            var route when route.StartsWith("lesson-planner/records", StringComparison.OrdinalIgnoreCase) => "Lesson Plans",
            var route when route.StartsWith("lesson-planner/review", StringComparison.OrdinalIgnoreCase) => "Lesson Plan Review",
            var route when route.Equals("notices", StringComparison.OrdinalIgnoreCase) => "Notices Dashboard",
            var route when route.StartsWith("notices/entry", StringComparison.OrdinalIgnoreCase) => "Notices Entry/Edit",
            var route when route.StartsWith("notices/records", StringComparison.OrdinalIgnoreCase) => "Notices View/Filter",
            var route when route.StartsWith("student-leave/entry", StringComparison.OrdinalIgnoreCase) => "New Student Leave Request",
            var route when route.StartsWith("student-leave/records", StringComparison.OrdinalIgnoreCase) => "Student Leave Requests",
            var route when route.StartsWith("student-leave/approvals", StringComparison.OrdinalIgnoreCase) => "Student Leave Approval Inbox",
            var route when route.StartsWith("student-leave/balances", StringComparison.OrdinalIgnoreCase) => "Student Leave Balances",
            var route when route.Equals("student-leave", StringComparison.OrdinalIgnoreCase) => "Student Leave Dashboard",
            var route when route.StartsWith("staff-leave/entry", StringComparison.OrdinalIgnoreCase) => "New Staff Leave Request",
            var route when route.StartsWith("staff-leave/records", StringComparison.OrdinalIgnoreCase) => "Staff Leave Requests",
            var route when route.StartsWith("staff-leave/approvals", StringComparison.OrdinalIgnoreCase) => "Staff Leave Approval Inbox",
            var route when route.StartsWith("staff-leave/balances", StringComparison.OrdinalIgnoreCase) => "Staff Leave Balances",
            var route when route.StartsWith("staff-leave/setup", StringComparison.OrdinalIgnoreCase) => "Leave Policy & Entitlement Setup",
            var route when route.Equals("staff-leave", StringComparison.OrdinalIgnoreCase) => "Staff Leave Dashboard",
            var route when route.StartsWith("leave-management/reports", StringComparison.OrdinalIgnoreCase) => "Leave Reports",
            var route when route.Equals("leave-management", StringComparison.OrdinalIgnoreCase) => "Leave Management Dashboard",
            var route when route.StartsWith("leave/entry", StringComparison.OrdinalIgnoreCase) => "Student Leave Request",
            var route when route.StartsWith("leave/records", StringComparison.OrdinalIgnoreCase) => "Student Leave Requests",
            var route when route.StartsWith("leave/approvals", StringComparison.OrdinalIgnoreCase) => "Student Leave Approval Inbox",
            var route when route.Equals("leave", StringComparison.OrdinalIgnoreCase) => "Student Leave Dashboard",
            var route when route.StartsWith("documents/identity-cards/design", StringComparison.OrdinalIgnoreCase) => "Design Student ID Card",
            var route when route.StartsWith("documents/identity-cards", StringComparison.OrdinalIgnoreCase) => "Student Identity Cards",
            var route when route.StartsWith("documents/school-leaving-certificate", StringComparison.OrdinalIgnoreCase) => "School Leaving Certificate",
            var route when route.StartsWith("documents/student-leave-certificate", StringComparison.OrdinalIgnoreCase) => "School Leaving Certificate",
            var route when route.StartsWith("documents/teacher-experience-letter", StringComparison.OrdinalIgnoreCase) => "Teacher Experience Letter",
            var route when route.StartsWith("documents/certificates", StringComparison.OrdinalIgnoreCase) => "Documents & Certificates",
            var route when route.Equals("finance", StringComparison.OrdinalIgnoreCase) => "Finance Dashboard",
            var route when route.StartsWith("finance/expenses/reports", StringComparison.OrdinalIgnoreCase) => "Expense Reports",
            var route when route.Equals("finance/expenses", StringComparison.OrdinalIgnoreCase) => "Expense Management",
            var route when route.StartsWith("finance/expenses/entry", StringComparison.OrdinalIgnoreCase) => "Expense Entry",
            var route when route.StartsWith("finance/expenses/records", StringComparison.OrdinalIgnoreCase) => "Expense Records",
            var route when route.Equals("finance/payroll", StringComparison.OrdinalIgnoreCase) => "Payroll Management",
            var route when route.StartsWith("finance/payroll/reports", StringComparison.OrdinalIgnoreCase) => "Payroll Reports",
            var route when route.StartsWith("finance/payroll/runs", StringComparison.OrdinalIgnoreCase) => "Payroll Runs",
            var route when route.StartsWith("finance/payroll/records", StringComparison.OrdinalIgnoreCase) => "Payroll Records",
            var route when route.StartsWith("finance/payroll/setup", StringComparison.OrdinalIgnoreCase) => "Payroll Setup",
            var route when route.Equals("finance/access", StringComparison.OrdinalIgnoreCase) => "Access Management",
            var route when route.Equals("finance/approvals", StringComparison.OrdinalIgnoreCase) => "Finance Approvals",
            var route when route.StartsWith("finance/approvals/history", StringComparison.OrdinalIgnoreCase) => "Approval History",
            var route when route.Equals("purchase", StringComparison.OrdinalIgnoreCase) => "Purchase Management",
            var route when route.StartsWith("purchase/orders", StringComparison.OrdinalIgnoreCase) => "Purchase Orders",
            var route when route.StartsWith("purchase/receipts", StringComparison.OrdinalIgnoreCase) => "Goods Receipts",
            var route when route.Equals("shop", StringComparison.OrdinalIgnoreCase) => "Shop Management",
            var route when route.StartsWith("shop/sales", StringComparison.OrdinalIgnoreCase) => "Shop POS / Sales",
            var route when route.StartsWith("shop/inventory", StringComparison.OrdinalIgnoreCase) => "Shop Inventory",
            var route when route.StartsWith("shop/reports", StringComparison.OrdinalIgnoreCase) => "Shop Reports",
            var route when route.Equals("store", StringComparison.OrdinalIgnoreCase) => "Store Management",
            var route when route.StartsWith("store/requisitions", StringComparison.OrdinalIgnoreCase) => "Store Requisitions",
            var route when route.StartsWith("store/stock", StringComparison.OrdinalIgnoreCase) => "Store Stock",
            _ => "BelbeTros365",
        };

    /// <summary>
    /// Applies only under finance/accounting/workspace. The query is searched for substrings in the
    /// order shown, so ?view=students also yields "Student Ledger". No recognised view gives the
    /// workspace title.
    /// </summary>
    private string? AccountingViewTitle
    {
        get
        {
            if (!Navigation.ToBaseRelativePath(Navigation.Uri).StartsWith("finance/accounting/workspace", StringComparison.OrdinalIgnoreCase))
                return null;

            var query = new Uri(Navigation.Uri).Query;
            if (query.Contains("view=accounts", StringComparison.OrdinalIgnoreCase))
                return "Chart of Accounts";
            if (query.Contains("view=journals", StringComparison.OrdinalIgnoreCase))
                return "Journals";
            if (query.Contains("view=trial", StringComparison.OrdinalIgnoreCase))
                return "Trial Balance";
            if (query.Contains("view=student", StringComparison.OrdinalIgnoreCase))
                return "Student Ledger";

            return "Accounting Workspace";
        }
    }

    /// <summary>
    /// Applies only under timetable/entry: a query containing tab=slot selects the assignment
    /// title, and anything else selects the creation title.
    /// </summary>
    private string? TimetableViewTitle
    {
        get
        {
            if (!Navigation.ToBaseRelativePath(Navigation.Uri).StartsWith("timetable/entry", StringComparison.OrdinalIgnoreCase))
                return null;

            var query = new Uri(Navigation.Uri).Query;
            return query.Contains("tab=slot", StringComparison.OrdinalIgnoreCase)
                ? "View / Assign Timetable"
                : "Create Timetable";
        }
    }

    /// <summary>
    /// Applies only under fees/entry: the workflow value picks the title, and a missing or unknown
    /// workflow gives "Generate Fee Invoices".
    /// </summary>
    private string? FeeWorkflowTitle
    {
        get
        {
            if (!Navigation.ToBaseRelativePath(Navigation.Uri).StartsWith("fees/entry", StringComparison.OrdinalIgnoreCase))
                return null;

            var query = new Uri(Navigation.Uri).Query;
            if (query.Contains("workflow=receive", StringComparison.OrdinalIgnoreCase))
                return "Receive Fee Payment";
            if (query.Contains("workflow=defaulters", StringComparison.OrdinalIgnoreCase))
                return "Fee Defaulters";
            if (query.Contains("workflow=reconciliation", StringComparison.OrdinalIgnoreCase))
                return "Cashier Reconciliation";

            return "Generate Fee Invoices";
        }
    }

    /// <summary>
    /// Both menus read the API-built list. Until the first successful load the list is empty and no
    /// sections are drawn.
    /// </summary>
    private IReadOnlyList<MenuSection> SidebarSections => databaseSidebarSections;

    /// <summary>
    /// The result is materialised so the caller can test Count and then iterate the same filtered
    /// list.
    /// </summary>
    private IReadOnlyList<MenuNode> GetVisibleMenuItems(IReadOnlyList<MenuNode> items) =>
        items.Where(NodeIsVisible).ToList();

    /// <summary>
    /// Same section gates as the sidebar, but items are tested with NodeIsVisibleForChrome, so the
    /// search text is ignored.
    /// </summary>
    private IEnumerable<MenuSection> TopbarSections =>
        SidebarSections.Where(section =>
            section.IsActive &&
            section.IsVisible &&
            HasConfiguredPermission(section.Permission) &&
            section.Items.Any(NodeIsVisibleForChrome));

    /// <summary>
    /// Blank icons become bi-dot; any other value is used unchanged.
    /// </summary>
    private static string IconName(string? icon) =>
        string.IsNullOrWhiteSpace(icon) ? "bi-dot" : icon;

    // Maps titles and routes to a contextual Bootstrap icon when the
    // database stored no icon or a generic fallback icon such as "bi-window".
    private static string ResolveSidebarIcon(string? icon, string? title, string? route)
    {
        // A specific stored icon is kept, and gains the bi- prefix if it lacks one: "house"
        // becomes "bi-house". Blank icons and the three generic names fall through to keyword
        // matching.
        if (!string.IsNullOrWhiteSpace(icon) &&
            !icon.Equals("bi-window", StringComparison.OrdinalIgnoreCase) &&
            !icon.Equals("bi-dot", StringComparison.OrdinalIgnoreCase) &&
            !icon.Equals("bi-circle", StringComparison.OrdinalIgnoreCase))
        {
            return icon.StartsWith("bi-", StringComparison.OrdinalIgnoreCase) ? icon : $"bi-{icon}";
        }

        // Title and route are joined and lower-cased, so one substring search covers both.
        var key = $"{title} {route}".ToLowerInvariant();

        // Rules are checked top to bottom and the first hit wins. For example, "Fee Reports" with
        // /fees/reports reaches the fee rule before the report rule and gets bi-cash-coin. Moving
        // a rule changes the icon of every entry that matches more than one rule.
        if (ContainsAny(key, "academic year")) return "bi-calendar3";
        if (ContainsAny(key, "timetable", "datesheet", "schedule")) return "bi-calendar-week";
        if (ContainsAny(key, "exam", "marks grading", "grading", "result card", "result")) return "bi-journal-check";
        if (ContainsAny(key, "grade level", "/grade", "grades")) return "bi-layers";
        if (ContainsAny(key, "section")) return "bi-grid-3x3-gap";
        if (ContainsAny(key, "subject", "discipline")) return "bi-book";
        if (ContainsAny(key, "assign", "allocation", "availability")) return "bi-person-check";
        if (ContainsAny(key, "period", "crossover", "free period")) return "bi-clock-history";
        if (ContainsAny(key, "teacher", "staff")) return "bi-person-badge";
        if (ContainsAny(key, "student", "admission", "enrollment")) return "bi-mortarboard";
        if (ContainsAny(key, "attendance")) return "bi-clipboard-check";
        if (ContainsAny(key, "leave")) return "bi-calendar-x";
        if (ContainsAny(key, "online", "assessment", "test")) return "bi-laptop";
        if (ContainsAny(key, "fee", "invoice", "payment")) return "bi-cash-coin";
        if (ContainsAny(key, "payroll", "salary")) return "bi-wallet2";
        if (ContainsAny(key, "expense", "approval")) return "bi-receipt";
        if (ContainsAny(key, "account", "ledger", "finance")) return "bi-bank";
        if (ContainsAny(key, "purchase", "vendor")) return "bi-cart3";
        if (ContainsAny(key, "shop", "store", "inventory")) return "bi-box-seam";
        if (ContainsAny(key, "notice", "communication", "message")) return "bi-megaphone";
        if (ContainsAny(key, "document", "print", "card")) return "bi-file-earmark-text";
        if (ContainsAny(key, "report")) return "bi-file-earmark-bar-graph";
        if (ContainsAny(key, "setting", "setup", "profile", "role", "permission", "menu")) return "bi-gear";
        if (ContainsAny(key, "study", "material", "lesson")) return "bi-journal-richtext";
        if (ContainsAny(key, "campus", "school")) return "bi-building";
        if (ContainsAny(key, "dashboard", "hub", "overview")) return "bi-speedometer2";
        if (ContainsAny(key, "entry", "create", "add", "register")) return "bi-pencil-square";
        if (ContainsAny(key, "view", "record", "manage", "list")) return "bi-table";
        if (ContainsAny(key, "grade")) return "bi-layers";

        // Reached only when no keyword matched.
        return "bi-file-earmark";
    }

    /// <summary>
    /// Case-insensitive substring test that returns true as soon as any needle occurs.
    /// </summary>
    private static bool ContainsAny(string haystack, params string[] needles) =>
        needles.Any(needle => haystack.Contains(needle, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Sidebar visibility is chrome visibility plus the search filter.
    /// </summary>
    private bool NodeIsVisible(MenuNode node) => NodeIsVisibleForChrome(node) && NodeMatchesSearch(node);

    /// <summary>
    /// Recursive visibility shared by the sidebar and the top bar. A node is dropped if it is a
    /// hidden module dashboard link, inactive, invisible or lacking its configured permission, and
    /// the trial-journey node needs a trial session. Otherwise it stays if its own route passes
    /// role route access or any child stays, so a group without a route remains while it has a
    /// visible child.
    /// </summary>
    private bool NodeIsVisibleForChrome(MenuNode node)
    {
        if (IsHiddenModuleDashboardLink(node) || !node.IsActive || !node.IsVisible || !HasConfiguredPermission(node.Permission))
            return false;
        if (node.Id == "trial-journey" && !ApiClient.IsTrialSession)
            return false;
        return (!string.IsNullOrWhiteSpace(node.Route) && IsVisible(node.Route))
               || node.Children.Any(NodeIsVisibleForChrome);
    }

    /// <summary>
    /// A node with id dashboard, or whose route is the main hub or an overview route, is always
    /// kept. Otherwise it is hidden when its title is a module dashboard menu title or its id ends
    /// in -dashboard, as in fees-dashboard.
    /// </summary>
    private static bool IsHiddenModuleDashboardLink(MenuNode node)
    {
        if (string.Equals(node.Id, "dashboard", StringComparison.OrdinalIgnoreCase)
            || ModuleDashboardCatalog.IsMainHubRoute(node.Route)
            || ModuleDashboardCatalog.IsOverviewRoute(node.Route)) return false;

        if (ModuleDashboardCatalog.IsModuleDashboardMenuTitle(node.Title)) return true;
        return node.Id.EndsWith("-dashboard", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns true without checking prefixes for Super Admins, trial sessions and sale-package
    /// routes. It also returns true whenever enforcement is not explicitly on, including when the
    /// license state is null.
    /// </summary>
    private bool IsRouteLicensed(string? route)
    {
        if (RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, "SuperAdmin")
            || ApiClient.IsTrialSession
            || route is not null && route.StartsWith("/settings/sale-packages", StringComparison.OrdinalIgnoreCase)
            || licenseState?.EnforcementEnabled != true) return true;
        // The longest matching prefix decides. Example: with /fees inactive and /fees/reports
        // active, /fees/reports/daily matches both and is licensed by the longer prefix, while
        // /fees/entry matches only /fees and is locked. A route matching no prefix is licensed.
        var path = Navigation.ToAbsoluteUri(route).AbsolutePath;
        return licenseState.Routes
            .Where(item => path.Equals(item.RoutePrefix, StringComparison.OrdinalIgnoreCase)
                || path.StartsWith(item.RoutePrefix + "/", StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(item => item.RoutePrefix.Length)
            .FirstOrDefault()?.IsActive ?? true;
    }

    /// <summary>
    /// A blank permission or a Super Admin role always passes. Otherwise the text is split on
    /// commas and semicolons with each entry trimmed, and holding any one entry is enough: "a.view;
    /// a.edit" passes with either.
    /// </summary>
    private bool HasConfiguredPermission(string? permission)
    {
        if (string.IsNullOrWhiteSpace(permission) ||
            RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, "SuperAdmin"))
            return true;
        return RoleAccessMatrix.HasAnyPermission(ApiClient.Session?.Permissions,
            permission.Split([',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
    }

    /// <summary>
    /// A node matches when its title contains the trimmed search text, ignoring case, or when any
    /// descendant's title does, so ancestors of a match stay visible.
    /// </summary>
    private bool NodeMatchesSearch(MenuNode node) =>
        string.IsNullOrWhiteSpace(menuSearch) ||
        node.Title.Contains(menuSearch.Trim(), StringComparison.OrdinalIgnoreCase) ||
        node.Children.Any(NodeMatchesSearch);

    /// <summary>
    /// Search text or an active page inside the section forces it open; otherwise the collapse set
    /// decides.
    /// </summary>
    private bool IsSectionExpanded(string sectionId, IReadOnlyList<MenuNode> sectionItems) =>
        !string.IsNullOrWhiteSpace(menuSearch) ||
        sectionItems.Any(NodeHasActiveRoute) ||
        !collapsedSections.Contains(sectionId);

    /// <summary>
    /// Same rule for parent nodes, using collapsedNodes.
    /// </summary>
    private bool IsNodeExpanded(MenuNode node) =>
        !string.IsNullOrWhiteSpace(menuSearch) ||
        NodeHasActiveRoute(node) ||
        !collapsedNodes.Contains(node.Id);

    private void ClearMenuSearch()
    {
        // Clearing the search returns sections and nodes to whatever the collapse sets say.
        menuSearch = string.Empty;
    }

    private void ToggleSection(string sectionId)
    {
        // HashSet.Add returns false when the id is already present, so the first click adds it and
        // the next removes it. While search or an active route forces the section open, the toggle
        // still flips the stored state, which shows once the override ends.
        if (!collapsedSections.Add(sectionId))
            collapsedSections.Remove(sectionId);
    }

    private void ToggleNode(string nodeId)
    {
        // Same add-or-remove toggle for parent nodes.
        if (!collapsedNodes.Add(nodeId))
            collapsedNodes.Remove(nodeId);
    }

    /// <summary>
    /// True when this node's route, or any descendant's route, is the current page.
    /// </summary>
    private bool NodeHasActiveRoute(MenuNode node)
    {
        if (!string.IsNullOrWhiteSpace(node.Route) && IsMenuItemActive(node.Route))
            return true;
        return node.Children.Any(NodeHasActiveRoute);
    }

    /// <summary>
    /// First character of the trimmed display name, upper-cased, so " x user" gives "X". A blank or
    /// missing name gives "U".
    /// </summary>
    private string UserInitial =>
        !string.IsNullOrWhiteSpace(ApiClient.Session?.DisplayName)
            ? ApiClient.Session.DisplayName.Trim()[0].ToString().ToUpperInvariant()
            : "U";

    /// <summary>
    /// Runs before the first render: it sets the default collapses and attaches the event handlers.
    /// API loading waits for OnAfterRenderAsync, and Dispose removes every handler attached here.
    /// </summary>
    protected override void OnInitialized()
    {
        ApplyDefaultNavigationState();
        LoadingState.Changed += OnLoadingStateChanged;
        Navigation.LocationChanged += OnLocationChanged;
        ApiClient.SchoolBrandingChanged += OnSchoolBrandingChanged;
        ApiClient.SessionChanged += OnSessionChanged;
        ApiClient.NoticeStateChanged += OnNoticeStateChanged;
        ApiClient.SidebarMenuChanged += OnSidebarMenuChanged;
    }

    /// <summary>
    /// Five named sections start collapsed, and every node starts expanded.
    /// </summary>
    private void ApplyDefaultNavigationState()
    {
        collapsedSections.Clear();
        collapsedNodes.Clear();
        collapsedSections.UnionWith(new[] { "operations", "online-assessment", "lesson-planner", "communication", "administration" });
    }

    /// <summary>
    /// Startup runs once, after the first render. InitializeAsync comes first because the session
    /// it sets up feeds the journey check, license and menu access, tab tracking and notice access.
    /// Branding failures are swallowed on their own. Any other failure ends startup early with no
    /// message, and the finally block still re-renders so the shell reflects whatever did load.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender || initialized)
        {
            return;
        }

        initialized = true;

        try
        {
            await ApiClient.InitializeAsync();
            // Runs right after initialisation, so a page entered from the trial journey records
            // its return target on first load.
            CaptureJourneyReturn();

            try
            {
                var branding = await ApiClient.GetSchoolBrandingAsync();
                await ApplyThemeAsync(branding);
            }
            catch
            {
                // Theme is cosmetic and never blocks the workspace.
            }

            // Menu loading traps its own errors, so startup goes on to restore tabs even when the
            // menu is unavailable.
            await LoadSidebarMenuAsync();
            // Tabs are restored before TrackCurrentPage opens the current page.
            await TabState.RestoreAsync();
            TrackCurrentPage();
            // Polling starts last, once the session that decides notice access is known.
            await ConfigureNoticePollingAsync();
        }
        catch
        {
        }
        finally
        {
            StateHasChanged();
        }
    }

    /// <summary>
    /// A session change can alter roles, permissions and licensing, so the menu is reloaded and
    /// notice polling restarted under the new access. The work runs through InvokeAsync on the
    /// renderer's dispatcher, and the returned task is discarded.
    /// </summary>
    private void OnSessionChanged()
    {
        _ = InvokeAsync(async () =>
        {
            try
            {
                await LoadSidebarMenuAsync();
                await ConfigureNoticePollingAsync();
            }
            catch
            {
                // Keep the workspace shell usable if menu configuration
                // cannot be retrieved temporarily from the API.
            }
            finally
            {
                StateHasChanged();
            }
        });
    }

    /// <summary>
    /// Branding changes apply the new theme without re-rendering the layout.
    /// </summary>
    private void OnSchoolBrandingChanged(SchoolBrandingResponse branding)
    {
        _ = InvokeAsync(() => ApplyThemeAsync(branding));
    }

    /// <summary>
    /// Only the theme key is passed to the script, and any interop error is ignored.
    /// </summary>
    private async Task ApplyThemeAsync(SchoolBrandingResponse branding)
    {
        try
        {
            await JS.InvokeVoidAsync("belbeTroTheme.apply", branding.ThemeKey);
        }
        catch
        {
            // JS interop is unavailable during some render states.
        }
    }

    /// <summary>
    /// Notice state changes refresh the count and previews; RefreshNoticesAsync re-renders by
    /// itself.
    /// </summary>
    private void OnNoticeStateChanged()
    {
        _ = InvokeAsync(RefreshNoticesAsync);
    }

    /// <summary>
    /// Reloads the menu after it changes, then re-renders; LoadSidebarMenuAsync traps its own
    /// failures.
    /// </summary>
    private void OnSidebarMenuChanged()
    {
        _ = InvokeAsync(async () =>
        {
            await LoadSidebarMenuAsync();
            StateHasChanged();
        });
    }

    /// <summary>
    /// License state is fetched before the menu, so new sections render with the current locks. A
    /// failed license request clears licenseState, which turns locking off. A null or failed menu
    /// request keeps the sections already loaded.
    /// </summary>
    private async Task LoadSidebarMenuAsync()
    {
        try
        {
            licenseState = await ApiClient.GetLicenseStateAsync();
        }
        catch
        {
            licenseState = null;
        }

        try
        {
            var entries = await ApiClient.GetSidebarMenuAsync();
            if (entries is null)
            {
                return;
            }

            // Entries are cloned and normalised by SidebarMenuHierarchy before the tree is built.
            var normalizedEntries = SidebarMenuHierarchy.CloneAndNormalize(entries);

            databaseSidebarSections = BuildSidebarSections(normalizedEntries);
        }
        catch
        {
            // The sidebar must never fail because the menu endpoint
            // is temporarily unreachable. The previously loaded sections remain visible.
        }
    }

    /// <summary>
    /// Turns flat entries into sections. Entries with a blank id are dropped, and for duplicate
    /// ids, ignoring case, the first entry is kept. Children are grouped by parent id and ordered
    /// by SortOrder, then MenuName. Only parentless entries that are active and visible become
    /// sections; the flags of deeper entries are kept on the nodes for render-time filtering.
    /// </summary>
    private static IReadOnlyList<MenuSection> BuildSidebarSections(IReadOnlyList<SidebarMenuEntry> entries)
    {
        var entryById = entries
            .Where(entry => !string.IsNullOrWhiteSpace(entry.Id))
            .GroupBy(entry => entry.Id, StringComparer.OrdinalIgnoreCase)
            .Select(group => group.First())
            .ToArray();

        var children = entryById
            .Where(entry => !string.IsNullOrWhiteSpace(entry.ParentMenuId))
            .GroupBy(entry => entry.ParentMenuId!, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                group => group.Key,
                group => group.OrderBy(entry => entry.SortOrder)
                              .ThenBy(entry => entry.MenuName)
                              .ToArray(),
                StringComparer.OrdinalIgnoreCase);

        // Builds a node and its subtree. ancestors holds the ids on the path from the section. If
        // this entry's id is already in it, a hidden, inactive node with no children is returned
        // instead of recursing further.
        MenuNode BuildNode(SidebarMenuEntry entry, HashSet<string> ancestors)
        {
            if (!ancestors.Add(entry.Id))
            {
                return new MenuNode(
                    entry.Id,
                    entry.MenuName,
                    entry.Route,
                    entry.Icon,
                    Array.Empty<MenuNode>(),
                    entry.Permission,
                    IsVisible: false,
                    IsActive: false);
            }

            // Each child gets its own copy of the ancestor set, so siblings do not see each
            // other's branches.
            var childItems = children.TryGetValue(entry.Id, out var childEntries)
                ? childEntries
                    .Select(child => BuildNode(child, new(ancestors, StringComparer.OrdinalIgnoreCase)))
                    .ToArray()
                : Array.Empty<MenuNode>();

            return new MenuNode(
                entry.Id,
                entry.MenuName,
                entry.Route,
                entry.Icon,
                childItems,
                entry.Permission,
                entry.IsVisible,
                entry.IsActive);
        }

        // Each section adds its own id to the ancestor set before building its children.
        return entryById
            .Where(entry => string.IsNullOrWhiteSpace(entry.ParentMenuId))
            .Where(entry => entry.IsActive && entry.IsVisible)
            .OrderBy(entry => entry.SortOrder)
            .ThenBy(entry => entry.MenuName)
            .Select(entry => new MenuSection(
                entry.Id,
                entry.MenuName,
                entry.Icon,
                children.TryGetValue(entry.Id, out var childEntries)
                    ? childEntries
                        .Select(item => BuildNode(item, new(StringComparer.OrdinalIgnoreCase) { entry.Id }))
                        .ToArray()
                    : Array.Empty<MenuNode>(),
                entry.Permission,
                entry.IsVisible,
                entry.IsActive))
            .ToArray();
    }

    /// <summary>
    /// Clears notice state so nothing from an earlier session lingers. It then starts polling only
    /// when the current session may view notices, and re-renders.
    /// </summary>
    private async Task ConfigureNoticePollingAsync()
    {
        StopNoticePolling();
        noticePanelOpen = false;
        unreadNoticeCount = 0;
        recentNotices = Array.Empty<NoticeboardPostResponse>();
        if (CanViewNotices)
        {
            // The loop starts first, so a failed first refresh does not leave polling off.
            noticePollingCancellation = new CancellationTokenSource();
            noticePollingTask = PollNoticesAsync(noticePollingCancellation.Token);
            await RefreshNoticesAsync();
        }
        StateHasChanged();
    }

    /// <summary>
    /// Refreshes once a minute. The first refresh comes from ConfigureNoticePollingAsync, and the
    /// timer's first tick follows a minute later. Each refresh runs on the renderer's dispatcher,
    /// and an error while not cancelled skips only that tick. Cancellation makes
    /// WaitForNextTickAsync throw OperationCanceledException, which ends the loop, and the timer is
    /// disposed on exit.
    /// </summary>
    private async Task PollNoticesAsync(CancellationToken cancellationToken)
    {
        using var timer = new PeriodicTimer(TimeSpan.FromMinutes(1));
        try
        {
            while (await timer.WaitForNextTickAsync(cancellationToken))
            {
                try
                {
                    await InvokeAsync(RefreshNoticesAsync);
                }
                catch (Exception) when (!cancellationToken.IsCancellationRequested)
                {
                    // A failed refresh is skipped; the next tick tries again.
                }
            }
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // Component or session is closing.
        }
    }

    /// <summary>
    /// The unread count and six recent notices are requested in parallel, and both are awaited
    /// before either field changes, so the badge and list update together. The flag is reset in
    /// finally, so a failed request does not block later refreshes, while the exception itself goes
    /// to the caller.
    /// </summary>
    private async Task RefreshNoticesAsync()
    {
        if (!CanViewNotices || noticeRefreshInProgress)
            return;
        noticeRefreshInProgress = true;
        try
        {
            var unreadCountTask = ApiClient.GetUnreadNoticeCountAsync(true);
            var recentNoticesTask = ApiClient.GetNoticesAsync(6, false, true);
            await Task.WhenAll(unreadCountTask, recentNoticesTask);
            unreadNoticeCount = await unreadCountTask;
            var notices = await recentNoticesTask;
            recentNotices = notices.ToList();
            StateHasChanged();
        }
        finally
        {
            noticeRefreshInProgress = false;
        }
    }

    /// <summary>
    /// Opening the notice panel closes the other popups and fetches fresh data; closing it fetches
    /// nothing.
    /// </summary>
    private async Task ToggleNoticePanelAsync()
    {
        userMenuOpen = false;
        openTopbarMenuId = null;
        openTopbarSubmenuId = null;
        noticePanelOpen = !noticePanelOpen;
        if (noticePanelOpen) await RefreshNoticesAsync();
    }

    /// <summary>
    /// Opening or closing the user menu closes the notice panel and any dropdown.
    /// </summary>
    private void ToggleUserMenu()
    {
        noticePanelOpen = false;
        openTopbarMenuId = null;
        openTopbarSubmenuId = null;
        userMenuOpen = !userMenuOpen;
    }

    /// <summary>
    /// Clicking the open section closes it; clicking another section switches to it with no flyout
    /// open.
    /// </summary>
    private void ToggleTopbarMenu(string itemId)
    {
        noticePanelOpen = false;
        userMenuOpen = false;
        if (string.Equals(openTopbarMenuId, itemId, StringComparison.Ordinal))
        {
            openTopbarMenuId = null;
            openTopbarSubmenuId = null;
            return;
        }

        openTopbarMenuId = itemId;
        openTopbarSubmenuId = null;
    }

    /// <summary>
    /// Hover only ever opens the flyout.
    /// </summary>
    private void OpenTopbarSubmenu(string itemId)
    {
        openTopbarSubmenuId = itemId;
    }

    /// <summary>
    /// Click toggles: the same id closes the flyout, and another id switches to it.
    /// </summary>
    private void ToggleTopbarSubmenu(string itemId)
    {
        openTopbarSubmenuId = string.Equals(openTopbarSubmenuId, itemId, StringComparison.Ordinal)
            ? null
            : itemId;
    }

    /// <summary>
    /// Closes the dropdown and flyout together; used by the top-bar links and the dismiss button.
    /// </summary>
    private void CloseTopbarMenu()
    {
        openTopbarMenuId = null;
        openTopbarSubmenuId = null;
    }

    /// <summary>
    /// Recursive: true when this item's route or any descendant's route is the current page.
    /// </summary>
    private bool IsTopbarItemActive(MenuNode item) =>
        (!string.IsNullOrWhiteSpace(item.Route) && IsMenuItemActive(item.Route))
        || item.Children.Any(IsTopbarItemActive);

    /// <summary>
    /// Guarded against double clicks, and with unsaved tabs the browser confirm must be accepted
    /// first. The finally block clears tabs and documents and navigates to the login page even when
    /// the logout call throws; the exception still propagates after that.
    /// </summary>
    private async Task LogoutAsync()
    {
        if (loggingOut)
        {
            return;
        }

        if (TabState.HasDirtyTabs &&
            !await JS.InvokeAsync<bool>("confirm", "Log out and discard unsaved changes in open forms?"))
        {
            return;
        }

        loggingOut = true;
        userMenuOpen = false;
        try
        {
            await ApiClient.LogoutAsync();
        }
        finally
        {
            loggingOut = false;
            TabState.Clear();
            DocumentState.Clear();
            Navigation.NavigateTo("/school-management-software-login", forceLoad: false);
        }
    }

    /// <summary>
    /// Opens the full notice list rather than the single notice.
    /// </summary>
    private async Task OpenNoticeAsync(NoticeboardPostResponse notice)
    {
        if (!notice.IsRead) await ApiClient.MarkNoticeSeenAsync(notice.NoticeId);
        noticePanelOpen = false;
        Navigation.NavigateTo("/notices/records");
    }

    private void CloseNoticePanel() => noticePanelOpen = false;

    /// <summary>
    /// On success it navigates to the test-users page; a false result shows an error above the
    /// page. The busy flag is reset in every case.
    /// </summary>
    private async Task ReturnToSuperAdminAsync()
    {
        if (returningToSuperAdmin)
            return;
        returningToSuperAdmin = true;
        sessionSwitchError = null;
        try
        {
            var restored = await ApiClient.ReturnToSuperAdminAsync();
            if (restored)
            {
                Navigation.NavigateTo("/security/test-users");
                return;
            }
            sessionSwitchError = "The Super Admin session could not be restored. Please sign in again.";
        }
        finally
        {
            returningToSuperAdmin = false;
        }
    }

    /// <summary>
    /// Cancels, disposes and forgets the current loop's token source and task without awaiting the
    /// task; the cancelled loop exits at its next wait.
    /// </summary>
    private void StopNoticePolling()
    {
        noticePollingCancellation?.Cancel();
        noticePollingCancellation?.Dispose();
        noticePollingCancellation = null;
        noticePollingTask = null;
    }

    /// <summary>
    /// Marshals the re-render onto the renderer's dispatcher through InvokeAsync.
    /// </summary>
    private void OnLoadingStateChanged() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Toggling the sidebar also closes any top-bar dropdown.
    /// </summary>
    private void ToggleSidebar()
    {
        openTopbarMenuId = null;
        openTopbarSubmenuId = null;
        sidebarCollapsed = !sidebarCollapsed;
    }

    /// <summary>
    /// Called on every sidebar link click.
    /// </summary>
    private void CloseMobileSidebar() => sidebarCollapsed = false;

    /// <summary>
    /// Every navigation closes help and all popups and updates the journey return target and the
    /// tab for the new page. It then refetches the guide hub and re-renders.
    /// </summary>
    private void OnLocationChanged(object? sender, Microsoft.AspNetCore.Components.Routing.LocationChangedEventArgs args)
    {
        _ = InvokeAsync(async () =>
        {
            helpOpen = false;
            noticePanelOpen = false;
            userMenuOpen = false;
            openTopbarMenuId = null;
            openTopbarSubmenuId = null;
            CaptureJourneyReturn();
            TrackCurrentPage();
            await RefreshImplementerCoachHubAsync();
            StateHasChanged();
        });
    }

    /// <summary>
    /// The hub is fetched only while the coach bar is shown. Otherwise, or on failure, it is null
    /// and no prerequisites are listed.
    /// </summary>
    private async Task RefreshImplementerCoachHubAsync()
    {
        if (!ShowImplementerCoach || !ApiClient.IsAuthenticated)
        {
            implementerCoachHub = null;
            return;
        }

        try
        {
            implementerCoachHub = await ApiClient.GetImplementerHubAsync();
        }
        catch
        {
            implementerCoachHub = null;
        }
    }

    /// <summary>
    /// On a trial-journey page the return target is cleared. Elsewhere, in a trial session, the
    /// first fromJourney pair decides: ?fromJourney=abc&amp;x=1 looks up module abc after
    /// unescaping and, if found, records it with the current page title. An unknown module or no
    /// such pair leaves the target unchanged.
    /// </summary>
    private void CaptureJourneyReturn()
    {
        if (IsOnJourneyPage)
        {
            JourneyReturn.Clear();
            return;
        }

        if (!ApiClient.IsTrialSession)
            return;

        var query = Navigation.ToAbsoluteUri(Navigation.Uri).Query;
        foreach (var pair in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var parts = pair.Split('=', 2);
            if (parts.Length != 2 ||
                !parts[0].Equals("fromJourney", StringComparison.OrdinalIgnoreCase))
                continue;

            var module = TrialJourneyModuleCatalog.Find(Uri.UnescapeDataString(parts[1]));
            if (module is null)
                break;

            JourneyReturn.Enter(module.StepKey, module.Title, CurrentPageTitle);
            break;
        }
    }

    /// <summary>
    /// The return route is read before the state is cleared, and navigation uses that value.
    /// </summary>
    private void ReturnToJourney()
    {
        var route = JourneyReturn.ReturnRoute;
        JourneyReturn.Clear();
        Navigation.NavigateTo(route);
    }

    /// <summary>
    /// Skips when the coach lacks a track or step, or while prerequisites are pending. The next
    /// route is chosen before the call because the coach state is cleared afterwards: the catalog's
    /// next visible step first, then the coach's next-step route, then the track route. A null hub
    /// from the API counts as failure and shows the error.
    /// </summary>
    private async Task CompleteImplementerCoachAsync()
    {
        if (!ImplementerCoach.IsActive || string.IsNullOrWhiteSpace(ImplementerCoach.TrackKey) ||
            string.IsNullOrWhiteSpace(ImplementerCoach.StepKey))
        {
            return;
        }

        if (ImplementerCoachPendingPrerequisites.Count > 0)
            return;

        implementerCoachBusy = true;
        implementerCoachError = null;
        var trackKey = ImplementerCoach.TrackKey!;
        var stepKey = ImplementerCoach.StepKey!;
        var nextRoute = ResolveNextImplementerStepRoute(trackKey, stepKey)
            ?? ImplementerCoach.NextStepRoute
            ?? ImplementerCoach.TrackRoute;

        var hub = await ApiClient.CompleteImplementerStepAsync(trackKey, stepKey);
        implementerCoachBusy = false;

        if (hub is null)
        {
            implementerCoachError = ApiClient.LastImplementerError ?? "Could not mark this step done. Try again.";
            return;
        }

        ImplementerCoach.Clear();
        implementerCoachHub = null;
        Navigation.NavigateTo(nextRoute);
    }

    private string? ResolveNextImplementerStepRoute(string trackKey, string stepKey)
    {
        var track = ImplementerTrackCatalog.FindTrack(trackKey);
        if (track is null)
            return null;

        // The sample-school flag selects which steps VisibleSteps returns. It is set by an active
        // tour, a trial session or a session with a school name.
        var sampleSchool = Tour.IsActive
            || ApiClient.IsTrialSession
            || !string.IsNullOrWhiteSpace(ApiClient.Session?.SchoolName);
        var steps = ImplementerTrackCatalog.VisibleSteps(track, sampleSchool);
        var index = steps.ToList().FindIndex(item =>
            item.StepKey.Equals(stepKey, StringComparison.OrdinalIgnoreCase));
        // Example with visible steps a, b, c in track t: step b gives /implement/t/c. Step c is
        // last and gives /implement/t, and so does a step key not in the list.
        if (index < 0 || index >= steps.Count - 1)
            return $"/implement/{trackKey}";

        return $"/implement/{trackKey}/{steps[index + 1].StepKey}";
    }

    /// <summary>
    /// Hides the coach bar by clearing its state.
    /// </summary>
    private void DismissImplementerCoach()
    {
        ImplementerCoach.Clear();
    }

    /// <summary>
    /// Clears the coach before navigating to the chosen route.
    /// </summary>
    private void GoImplementerCoachRoute(string route)
    {
        ImplementerCoach.Clear();
        Navigation.NavigateTo(route);
    }

    /// <summary>
    /// Only signed-in users get tabs, and the login and trial entry pages are never tracked. The
    /// route keeps its query, so /fees/entry?workflow=receive and /fees/entry reach TabState as
    /// different routes, each titled by CurrentPageTitle.
    /// </summary>
    private void TrackCurrentPage()
    {
        if (!ApiClient.IsAuthenticated) return;
        var route = CurrentTabRoute;
        if (route.Equals("/login", StringComparison.OrdinalIgnoreCase)
            || route.Equals("/school-management-software-login", StringComparison.OrdinalIgnoreCase)
            || route.Equals("/trial-implementer", StringComparison.OrdinalIgnoreCase)
            || route.Equals("/login/trial", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }
        TabState.Open(route, CurrentPageTitle, PageIcon(route));
    }

    /// <summary>
    /// First match wins: /fees/reports gets the report icon, /finance/accounting/workspace the edit
    /// icon, and settings or setup routes the gear. /app and /app/overview get the house, and
    /// anything else gets bi-window.
    /// </summary>
    private static string PageIcon(string route) =>
        route.Contains("reports", StringComparison.OrdinalIgnoreCase) ? "bi-file-earmark-bar-graph" :
        route.Contains("entry", StringComparison.OrdinalIgnoreCase) || route.Contains("workspace", StringComparison.OrdinalIgnoreCase) ? "bi-pencil-square" :
        route.Contains("settings", StringComparison.OrdinalIgnoreCase) || route.Contains("setup", StringComparison.OrdinalIgnoreCase) ? "bi-gear" :
        route.Equals("/app", StringComparison.OrdinalIgnoreCase) || route.Equals("/app/overview", StringComparison.OrdinalIgnoreCase) ? "bi-house" : "bi-window";

    /// <summary>
    /// Help closes every popup and clears sidebarCollapsed before it opens.
    /// </summary>
    private void OpenHelp()
    {
        noticePanelOpen = false;
        userMenuOpen = false;
        openTopbarMenuId = null;
        openTopbarSubmenuId = null;
        sidebarCollapsed = false;
        helpOpen = true;
    }

    private void CloseHelp() => helpOpen = false;

    /// <summary>
    /// Decides whether a menu route is the current page. The root route is active only on the root.
    /// A route with a query needs the same path and the same query, ignoring case, so
    /// /fees/entry?workflow=receive is not active on /fees/entry. Module roots have custom rules;
    /// other routes match the path itself or any sub-path.
    /// </summary>
    private bool IsMenuItemActive(string route)
    {
        var currentUri = new Uri(Navigation.Uri);
        var targetUri = Navigation.ToAbsoluteUri(route);
        var current = currentUri.AbsolutePath;
        var target = targetUri.AbsolutePath;

        if (route == "/")
            return current == "/";

        if (!string.IsNullOrWhiteSpace(targetUri.Query))
            return current.Equals(target, StringComparison.OrdinalIgnoreCase)
                && currentUri.Query.Equals(targetUri.Query, StringComparison.OrdinalIgnoreCase);

        // Examples: /exams is active on /exams/reports but not on /exams/online/x. Because &&
        // binds tighter than ||, /online-assessments is active on that exact path with no query,
        // or anywhere under /exams/online. /finance and /settings match only themselves.
        return target switch
        {
            "/admissions" => HasRoutePrefix(current, "/admissions") || HasRoutePrefix(current, "/student-admin"),
            "/attendance" => HasRoutePrefix(current, "/attendance"),
            "/leave-management" => HasRoutePrefix(current, "/leave-management") ||
                HasRoutePrefix(current, "/student-leave") ||
                HasRoutePrefix(current, "/staff-leave") ||
                HasRoutePrefix(current, "/leave"),
            "/exams" => HasRoutePrefix(current, "/exams") && !HasRoutePrefix(current, "/exams/online"),
            "/exams/online" => HasRoutePrefix(current, "/exams/online"),
            "/online-assessments" => current.Equals("/online-assessments", StringComparison.OrdinalIgnoreCase)
                && string.IsNullOrWhiteSpace(currentUri.Query) || HasRoutePrefix(current, "/exams/online"),
            "/finance" => current.Equals("/finance", StringComparison.OrdinalIgnoreCase),
            "/finance/accounting" => HasRoutePrefix(current, "/finance/accounting"),
            "/finance/expenses" => HasRoutePrefix(current, "/finance/expenses"),
            "/finance/payroll" => HasRoutePrefix(current, "/finance/payroll"),
            "/finance/access" => HasRoutePrefix(current, "/finance/access") ||
                HasRoutePrefix(current, "/finance/approvals") ||
                HasRoutePrefix(current, "/finance/approval-policies"),
            "/purchase" => HasRoutePrefix(current, "/purchase"),
            "/shop" => HasRoutePrefix(current, "/shop"),
            "/store" => HasRoutePrefix(current, "/store"),
            "/settings" => current.Equals("/settings", StringComparison.OrdinalIgnoreCase),
            "/settings/sale-packages" => current.Equals("/settings/sale-packages", StringComparison.OrdinalIgnoreCase),
            _ => HasRoutePrefix(current, target),
        };
    }

    /// <summary>
    /// Segment-aware prefix test: /fees matches /fees and /fees/x but not /feesx.
    /// </summary>
    private static bool HasRoutePrefix(string current, string prefix) =>
        current.Equals(prefix, StringComparison.OrdinalIgnoreCase)
        || current.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Detaches every handler attached in OnInitialized and cancels polling, so the services that
    /// raise these events no longer reference the layout.
    /// </summary>
    public void Dispose()
    {
        ApiClient.SessionChanged -= OnSessionChanged;
        ApiClient.NoticeStateChanged -= OnNoticeStateChanged;
        ApiClient.SidebarMenuChanged -= OnSidebarMenuChanged;
        ApiClient.SchoolBrandingChanged -= OnSchoolBrandingChanged;
        StopNoticePolling();
        LoadingState.Changed -= OnLoadingStateChanged;
        Navigation.LocationChanged -= OnLocationChanged;
    }

    /// <summary>
    /// Route access from roles and permissions only; licensing is handled separately by
    /// IsRouteLicensed.
    /// </summary>
    private bool IsVisible(string route) =>
        RoleAccessMatrix.CanAccessRoute(route, ApiClient.Session?.Roles, ApiClient.Session?.Permissions);
}
