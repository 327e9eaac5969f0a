/*
 * Builds the tab strip for the communication area from the current URL and the signed-in session.
 * The URL is reduced to a module key, and that key picks the header label, the icon and the tab
 * list. Every value is a computed property, so each render reads the route and session again. The
 * component subscribes to the client's SessionChanged event when it is initialized, runs the
 * client's InitializeAsync once after the first render, and unsubscribes when disposed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BelbeTro.Web.Client;

public class CommunicationModuleTabs : ComponentBase, IDisposable
{
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;
    /// <summary>
    /// Guards OnAfterRenderAsync so that the client initialization runs only once per component
    /// instance.
    /// </summary>
    private bool initialized;

    /// <summary>
    /// Strips the base URI, the query and the fragment, then trims slashes at both ends. For
    /// example, "communication/Broadcasts/entry?x=1" becomes "communication/Broadcasts/entry".
    /// </summary>
    private string Route => Navigation.ToBaseRelativePath(Navigation.Uri).Split('?', '#')[0].Trim('/');
    /// <summary>
    /// Under "communication/", the second path segment, lowercased, is the key, so
    /// "communication/Broadcasts/entry" gives "broadcasts". Routes with the prefixes "study" or
    /// "notices" map to "materials" and "notices". A bare "communication" has no trailing slash, so
    /// it gives an empty key and falls through to the portal defaults below.
    /// </summary>
    private string ModuleKey => Route.StartsWith("communication/", StringComparison.OrdinalIgnoreCase)
        ? Route.Split('/').ElementAtOrDefault(1)?.ToLowerInvariant() ?? string.Empty
        : Route.StartsWith("study", StringComparison.OrdinalIgnoreCase) ? "materials"
        : Route.StartsWith("notices", StringComparison.OrdinalIgnoreCase) ? "notices" : string.Empty;

    private string ModuleName => ModuleKey switch
    {
        "broadcasts" => "Broadcast Management",
        "materials" => "Study Material Management",
        "assignments" => "Assignment & Homework",
        "notices" => "News & Notice Board",
        "messages" => "Recipient Groups",
        _ => "Communication Portal"
    };

    private string ModuleIcon => ModuleKey switch
    {
        "broadcasts" => "bi-send",
        "materials" => "bi-book",
        "assignments" => "bi-journal-check",
        "notices" => "bi-megaphone",
        "messages" => "bi-people",
        _ => "bi-chat-square-text"
    };

    /// <summary>
    /// The default branch covers an empty or unrecognised key and shows the portal-wide tab list,
    /// which is filtered by access.
    /// </summary>
    private IReadOnlyList<ModuleTabItem> Items => ModuleKey switch
    {
        "broadcasts" => LifecycleItems("broadcasts", "Broadcast", includeGroups: true),
        "assignments" => AssignmentItems(),
        "messages" => GroupItems(),
        "materials" => MaterialItems(),
        "notices" => NoticeItems(),
        _ => ComponentItems()
    };

    /// <summary>
    /// The sequence numbers are fixed constants, so the renderer can diff parameters between
    /// renders. Items is rebuilt on every render.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleTabStrip>(0);
        builder.AddComponentParameter(1, "ModuleLabel", ModuleName);
        builder.AddComponentParameter(2, "ModuleIcon", ModuleIcon);
        builder.AddComponentParameter(3, "AriaLabel", ModuleName + " navigation");
        builder.AddComponentParameter(4, "ProductModuleId", "communication");
        builder.AddComponentParameter(5, "Items", Items);
        builder.CloseComponent();
    }

    /// <summary>
    /// Each tab appears only if CanUse accepts its route for the current session. Study materials
    /// and notices are checked against their own top-level routes, not routes under
    /// "/communication/".
    /// </summary>
    private IReadOnlyList<ModuleTabItem> ComponentItems()
    {
        var items = new List<ModuleTabItem>();
        AddIfAllowed(items, "/communication/broadcasts", "Broadcast Management", "bi-send");
        if (CanUse("/study")) items.Add(new("/study", "Study Materials", "bi-book"));
        AddIfAllowed(items, "/communication/assignments", "Assignments", "bi-journal-check");
        if (CanUse("/notices")) items.Add(new("/notices", "News & Notices", "bi-megaphone"));
        AddIfAllowed(items, "/communication/messages", "Recipient Groups", "bi-people");
        AddIfAllowed(items, "/communication/reports", "Reports", "bi-bar-chart-line");
        return items;
    }

    /// <summary>
    /// For module "broadcasts" and noun "Broadcast" with includeGroups, the list is entry, records,
    /// groups, groups/members, setup, giving five tabs all under "/communication/broadcasts".
    /// </summary>
    private static IReadOnlyList<ModuleTabItem> LifecycleItems(
        string module,
        string noun,
        bool includeGroups = false,
        bool includeSetup = true)
    {
        var prefix = "/communication/" + module;
        var items = new List<ModuleTabItem> { new(prefix + "/entry", noun + " Entry/Edit", "bi-plus-circle"), new(prefix + "/records", noun + " Records", "bi-list-check") };
        if (includeGroups)
        {
            items.Add(new(prefix + "/groups", "Recipient Groups", "bi-people"));
            items.Add(new(prefix + "/groups/members", "Group Members", "bi-person-lines-fill"));
        }
        if (includeSetup)
        {
            items.Add(new(prefix + "/setup", "Setup & Configuration", "bi-sliders"));
        }
        return items;
    }

    private static IReadOnlyList<ModuleTabItem> GroupItems() =>
    [
        new("/communication/messages/groups", "Recipient Groups", "bi-people"),
        new("/communication/messages/groups/members", "Group Members", "bi-person-lines-fill")
    ];

    private IReadOnlyList<ModuleTabItem> AssignmentItems()
    {
        var items = new List<ModuleTabItem> { new("/communication/assignments/records", "My Assignments", "bi-list-check") };
        // The "== true" comparisons turn a missing session, role list or permission list into
        // false, so such a user sees only "My Assignments".
        var canManage = ApiClient.Session?.Roles?.Any(role => role is "SuperAdmin" or "Admin" or "Teacher") == true ||
            ApiClient.Session?.Permissions?.Any(permission =>
                permission is "Communication.Assignment.Create" or "Communication.Assignment.ManageAll") == true;
        if (canManage)
        {
            // The entry tab goes in at index 1, after "My Assignments", and the groups tab goes
            // last.
            items.Insert(1, new("/communication/assignments/entry", "Assignment Entry/Edit", "bi-plus-circle"));
            items.Add(new("/communication/assignments/groups", "Recipient Groups", "bi-people"));
        }
        return items;
    }

    private static IReadOnlyList<ModuleTabItem> MaterialItems() =>
    [
        new("/study/entry", "Material Entry/Edit", "bi-plus-circle"),
        new("/study/records", "Material Records", "bi-list-check")
    ];

    private static IReadOnlyList<ModuleTabItem> NoticeItems() =>
    [
        new("/notices/entry", "Notice Entry/Edit", "bi-plus-circle"),
        new("/notices/records", "Notice Records", "bi-list-check")
    ];
    /// <summary>
    /// Passes the current session's roles and permissions, each possibly null, to the access
    /// matrix.
    /// </summary>
    private bool CanUse(string route) =>
        RoleAccessMatrix.CanAccessRoute(route, ApiClient.Session?.Roles, ApiClient.Session?.Permissions);
    private void AddIfAllowed(List<ModuleTabItem> items, string route, string label, string icon)
    {
        if (CanUse(route)) items.Add(new(route, label, icon));
    }
    /// <summary>
    /// Subscribes before any render, so session changes made during initialization also trigger a
    /// re-render.
    /// </summary>
    protected override void OnInitialized() => ApiClient.SessionChanged += OnSessionChanged;
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // firstRender is true only once per instance, and the flag also blocks repeat runs.
        if (!firstRender || initialized) return;
        initialized = true;
        await ApiClient.InitializeAsync();
        // Forces a re-render so the tabs reflect the session once initialization has finished.
        StateHasChanged();
    }
    /// <summary>
    /// InvokeAsync marshals the re-render onto the renderer's context, because the event may be
    /// raised from elsewhere.
    /// </summary>
    private void OnSessionChanged() => InvokeAsync(StateHasChanged);
    /// <summary>
    /// Removes the handler so the client's event no longer refers to this component after disposal.
    /// </summary>
    public void Dispose() => ApiClient.SessionChanged -= OnSessionChanged;
}
