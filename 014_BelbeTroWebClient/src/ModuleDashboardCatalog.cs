/*
 * Turns a flat list of sidebar menu entries into dashboard links, one per resolved module route.
 * BuildFromSidebar indexes the entries by parent id, picks the visible top-level modules and,
 * under each, the children that qualify as modules (or the top-level entry itself when none do).
 * TryAdd resolves each candidate's route, drops hub, overview, repeated and inaccessible routes,
 * then fills in description, accent and icon from the static route table or from fallbacks. Every
 * route comparison goes through Normalize, so table keys and callers' routes must agree on that
 * form.
 */
namespace BelbeTro.Web.Client;

/// <summary>
/// Dynamic module dashboards built from sidebar operation modules (second level).
/// </summary>
public static class ModuleDashboardCatalog
{
    /// <summary>
    /// Both routes are excluded from the results: top-level entries on "/" or this hub are skipped,
    /// and TryAdd drops resolved routes equal to either constant.
    /// </summary>
    public const string HubRoute = "/app";
    public const string OverviewRoute = "/app/overview";

    /// <summary>
    /// Keys must be in the form Normalize returns, because lookups use the normalised route;
    /// matching ignores case. The last segment of each key, other than a "dashboard" segment,
    /// also drives title matching in ResolveDashboardRoute.
    /// </summary>
    private static readonly Dictionary<string, Enrichment> EnrichmentByRoute = new(StringComparer.OrdinalIgnoreCase)
    {
        ["/admissions"] = new Enrichment("Inquiry pipeline, registration readiness, and intake priorities.", "admissions", "bi-person-vcard"),
        ["/attendance"] = new Enrichment("Today, month, and year attendance position for classes.", "attendance", "bi-clipboard-check"),
        ["/leave-management"] = new Enrichment("Staff and student leave balances, requests, and approvals.", "leave", "bi-calendar2-x"),
        ["/documents/certificates"] = new Enrichment("School-branded certificates, letters, and identity cards.", "documents", "bi-file-earmark-richtext"),
        ["/timetable"] = new Enrichment("Published schedules, teacher allocation, and period coverage.", "timetable", "bi-calendar-week"),
        ["/lesson-planner"] = new Enrichment("Draft plans, review queue, and upcoming class roadmaps.", "lesson", "bi-journal-text"),
        ["/study"] = new Enrichment("Learning resources published to the right classes and subjects.", "study", "bi-book"),
        ["/exams"] = new Enrichment("Terms, papers, marks workflow, and result readiness.", "exams", "bi-pencil-square"),
        ["/online-assessments/dashboard"] = new Enrichment("Digital papers, participation, and learning evidence.", "online", "bi-laptop"),
        ["/online-assessments"] = new Enrichment("Digital papers, participation, and learning evidence.", "online", "bi-pc-display"),
        ["/fees"] = new Enrichment("Billing, collections, overdue balances, and fee setup.", "fees", "bi-cash-coin"),
        ["/finance"] = new Enrichment("Receivables, expenses, approvals, and accounting readiness.", "finance", "bi-wallet2"),
        ["/finance/accounting"] = new Enrichment("Periods, journals, trial balance, and posting readiness.", "accounting", "bi-journal-richtext"),
        ["/finance/expenses"] = new Enrichment("Expense volume, entry, records, and reporting.", "expenses", "bi-receipt-cutoff"),
        ["/finance/payroll"] = new Enrichment("Salary runs, components, and payroll exceptions.", "payroll", "bi-person-badge"),
        ["/finance/access"] = new Enrichment("Approvals inbox, history, and policy configuration.", "access", "bi-shield-lock"),
        ["/communication"] = new Enrichment("Broadcasts, assignments, audiences, and delivery channels.", "communication", "bi-broadcast"),
        ["/notices"] = new Enrichment("Notice reach, unread position, and publishing activity.", "notices", "bi-megaphone"),
        ["/parent-engagement"] = new Enrichment("Secure parent conversations and engagement threads.", "parent", "bi-chat-heart"),
        ["/purchase"] = new Enrichment("Procurement orders, receipts, and supplier workflows.", "purchase", "bi-cart-check"),
        ["/shop"] = new Enrichment("School shop sales, stock, and counter operations.", "shop", "bi-bag-check"),
        ["/store"] = new Enrichment("Inventory, warehouses, and stock movements.", "store", "bi-boxes"),
        ["/master-data"] = new Enrichment("Campuses, grades, subjects, staff, and shared registers.", "master", "bi-database-gear"),
        ["/settings"] = new Enrichment("School profile, numbering, access, and technical setup.", "settings", "bi-sliders"),
        ["/contact-us"] = new Enrichment("Reach BelbeTros365 support and implementation help.", "communication", "bi-envelope-paper")
    };

    /// <summary>
    /// IsModuleNode treats any child whose id is in this set as a module, whatever its route or
    /// children.
    /// </summary>
    private static readonly HashSet<string> KnownModuleIds = new(StringComparer.OrdinalIgnoreCase)
    {
        "operations-admissions",
        "operations-attendance",
        "operations-leave",
        "operations-documents",
        "operations-timetable",
        "operations-exams",
        "admin-purchase",
        "admin-shop",
        "admin-store",
        "finance-payroll",
        "finance-fees",
        "finance-general-ledger",
        "finance-expense",
        "finance-access",
        "admin-master-data",
        "admin-settings",
        "lesson-planner",
        "online-assessment",
        "communication-portal",
        "communication-study",
        "communication-notices",
        "communication-parent-connect"
    };

    /// <summary>
    /// Holds the same ids as KnownModuleIds, and every value is already normalised and is a key of
    /// EnrichmentByRoute, so a fallback route always gets table enrichment.
    /// </summary>
    private static readonly Dictionary<string, string> FallbackRouteByModuleId = new(StringComparer.OrdinalIgnoreCase)
    {
        ["operations-admissions"] = "/admissions",
        ["operations-attendance"] = "/attendance",
        ["operations-leave"] = "/leave-management",
        ["operations-documents"] = "/documents/certificates",
        ["operations-timetable"] = "/timetable",
        ["operations-exams"] = "/exams",
        ["admin-purchase"] = "/purchase",
        ["admin-shop"] = "/shop",
        ["admin-store"] = "/store",
        ["finance-payroll"] = "/finance/payroll",
        ["finance-fees"] = "/fees",
        ["finance-general-ledger"] = "/finance/accounting",
        ["finance-expense"] = "/finance/expenses",
        ["finance-access"] = "/finance/access",
        ["admin-master-data"] = "/master-data",
        ["admin-settings"] = "/settings",
        ["lesson-planner"] = "/lesson-planner",
        ["online-assessment"] = "/online-assessments/dashboard",
        ["communication-portal"] = "/communication",
        ["communication-study"] = "/study",
        ["communication-notices"] = "/notices",
        ["communication-parent-connect"] = "/parent-engagement"
    };

    /// <summary>
    /// The callback receives the normalised route; links come out grouped by top-level module in
    /// SortOrder then MenuName order, and within a module in its children's order.
    /// </summary>
    public static IReadOnlyList<ModuleDashboardLink> BuildFromSidebar(
        IReadOnlyList<SidebarMenuEntry> entries,
        Func<string, bool> canAccessRoute)
    {
        // An empty list ends here with an empty result.
        if (entries.Count == 0)
        {
            return [];
        }

        // Works on copies; entries with a blank id are dropped, and of ids differing only in case
        // only the first occurrence is kept.
        var active = entries
            .Select(CloneEntry)
            .Where(entry => !string.IsNullOrWhiteSpace(entry.Id))
            .GroupBy(entry => entry.Id, StringComparer.OrdinalIgnoreCase)
            .Select(group => group.First())
            .ToArray();

        // The index holds every child regardless of IsActive or IsVisible; callers filter as
        // needed, and each child list is ordered by SortOrder then MenuName.
        var children = active
            .Where(entry => !string.IsNullOrWhiteSpace(entry.ParentMenuId))
            .GroupBy(entry => entry.ParentMenuId!, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                group => group.Key,
                group => group.OrderBy(entry => entry.SortOrder).ThenBy(entry => entry.MenuName).ToArray(),
                StringComparer.OrdinalIgnoreCase);

        // An id with no children yields an empty list rather than failing.
        IReadOnlyList<SidebarMenuEntry> GetChildren(string id) =>
            children.TryGetValue(id, out var kids) ? kids : [];

        // A root entry with a blank route normalises to an empty string, not a hub route, so it
        // stays in.
        var moduleNodes = active
            .Where(entry => string.IsNullOrWhiteSpace(entry.ParentMenuId))
            .Where(entry => entry.IsActive && entry.IsVisible)
            .Where(entry => !entry.Id.Equals("dashboard", StringComparison.OrdinalIgnoreCase))
            .Where(entry => !IsMainHubRoute(entry.Route))
            .OrderBy(entry => entry.SortOrder)
            .ThenBy(entry => entry.MenuName)
            .ToArray();

        var links = new List<ModuleDashboardLink>();
        var seenRoutes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var module in moduleNodes)
        {
            var submodules = GetChildren(module.Id)
                .Where(child => child.IsActive && child.IsVisible)
                .ToArray();

            // Example: a "Finance" root with children "Payroll" (id "finance-payroll") and "Help"
            // (no children, route "/help/faq") yields only Payroll; a root with no qualifying
            // children becomes its own single candidate.
            var candidates = submodules.Where(child => IsModuleNode(child, GetChildren)).ToArray();
            if (candidates.Length == 0)
            {
                candidates = [module];
            }

            foreach (var candidate in candidates)
            {
                // The top-level entry is passed as the component and the candidate as the module.
                TryAdd(links, seenRoutes, module, candidate, GetChildren, canAccessRoute);
            }
        }

        return links;
    }

    /// <summary>
    /// Checks run in this order: route resolution, hub and overview exclusion, duplicate check,
    /// access check, then enrichment.
    /// </summary>
    private static void TryAdd(
        List<ModuleDashboardLink> links,
        HashSet<string> seenRoutes,
        SidebarMenuEntry component,
        SidebarMenuEntry module,
        Func<string, IReadOnlyList<SidebarMenuEntry>> childrenOf,
        Func<string, bool> canAccessRoute)
    {
        var route = ResolveDashboardRoute(module, childrenOf);
        if (string.IsNullOrWhiteSpace(route) || IsMainHubRoute(route) || IsOverviewRoute(route))
        {
            return;
        }

        var normalized = Normalize(route);
        // The route is recorded before the access check, so a route that was denied is not offered
        // to the callback again for a later candidate.
        if (!seenRoutes.Add(normalized))
        {
            return;
        }

        if (!canAccessRoute(normalized))
        {
            return;
        }

        // Without a table entry the link gets a generic description, a title-derived accent and no
        // preferred icon.
        EnrichmentByRoute.TryGetValue(normalized, out var enrichment);
        enrichment ??= new Enrichment(
            $"Open the {module.MenuName} dashboard and related workflows.",
            AccentFor(module.MenuName));

        // Icon priority: the table's icon, then the module's own icon unless it is blank or
        // "bi-window", else "bi-grid".
        var icon = !string.IsNullOrWhiteSpace(enrichment.PreferredIcon)
            ? enrichment.PreferredIcon!
            : (string.IsNullOrWhiteSpace(module.Icon) || module.Icon.Equals("bi-window", StringComparison.OrdinalIgnoreCase)
                ? "bi-grid"
                : module.Icon);

        // Component fields describe the top-level entry, falling back to "bi-folder2" for its
        // icon; Title and SortOrder come from the candidate.
        links.Add(new ModuleDashboardLink(
            Component: component.MenuName.Trim(),
            ComponentIcon: string.IsNullOrWhiteSpace(component.Icon) ? "bi-folder2" : component.Icon,
            ComponentSortOrder: component.SortOrder,
            Title: module.MenuName.Trim(),
            Description: enrichment.Description,
            Route: normalized,
            Icon: icon,
            Accent: enrichment.Accent,
            SortOrder: module.SortOrder));
    }

    /// <summary>
    /// The tests run cheapest first; any child counts here, even an inactive one, and the route
    /// test is the last resort.
    /// </summary>
    private static bool IsModuleNode(
        SidebarMenuEntry entry,
        Func<string, IReadOnlyList<SidebarMenuEntry>> childrenOf)
    {
        if (KnownModuleIds.Contains(entry.Id))
        {
            return true;
        }

        if (FallbackRouteByModuleId.ContainsKey(entry.Id))
        {
            return true;
        }

        if (childrenOf(entry.Id).Count > 0)
        {
            return true;
        }

        return IsModuleDashboardRoute(entry.Route);
    }

    /// <summary>
    /// Returns a normalised route or null, trying in turn a dashboard child, the module's own
    /// route, the id fallback table, and title matching.
    /// </summary>
    private static string? ResolveDashboardRoute(
        SidebarMenuEntry module,
        Func<string, IReadOnlyList<SidebarMenuEntry>> childrenOf)
    {
        // Children come in SortOrder then MenuName order, and only IsActive is checked, so the
        // first active child titled like a dashboard or with an id ending "-dashboard", and with a
        // route, wins even if hidden.
        foreach (var child in childrenOf(module.Id))
        {
            if (!child.IsActive)
            {
                continue;
            }

            var dashboardChild = IsModuleDashboardMenuTitle(child.MenuName)
                || child.Id.EndsWith("-dashboard", StringComparison.OrdinalIgnoreCase);

            if (dashboardChild && !string.IsNullOrWhiteSpace(child.Route))
            {
                return Normalize(child.Route);
            }
        }

        if (!string.IsNullOrWhiteSpace(module.Route) && LooksLikeDashboardRoute(module.Route))
        {
            return Normalize(module.Route);
        }

        // Fallback values are stored normalised, so they are returned unchanged.
        if (FallbackRouteByModuleId.TryGetValue(module.Id, out var fallback))
        {
            return fallback;
        }

        // Last resort: match the title against each table route's last non-"dashboard" segment.
        // "/leave-management" gives "leave management", so "Staff Leave Management" resolves to
        // "/leave-management". The first match found is returned.
        var titled = module.MenuName.Trim();
        foreach (var (route, _) in EnrichmentByRoute)
        {
            if (titled.Equals(TitleFromRoute(route), StringComparison.OrdinalIgnoreCase)
                || titled.Contains(TitleFromRoute(route), StringComparison.OrdinalIgnoreCase))
            {
                return route;
            }
        }

        return null;
    }

    /// <summary>
    /// Example: "/library" is true as any single segment other than "app" passes;
    /// "/finance/payroll" is true; "/finance/reports" and "/library/books" are false; an empty
    /// route has no segments and is false.
    /// </summary>
    private static bool LooksLikeDashboardRoute(string route)
    {
        var normalized = Normalize(route);
        if (EnrichmentByRoute.ContainsKey(normalized))
        {
            return true;
        }

        var segments = normalized.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (segments.Length == 1)
        {
            return !segments[0].Equals("app", StringComparison.OrdinalIgnoreCase);
        }

        if (segments.Length == 2 && segments[0].Equals("finance", StringComparison.OrdinalIgnoreCase))
        {
            var page = segments[1];
            // Reached only after the table lookup failed; these are the finance pages accepted by
            // name, compared with their exact casing.
            return page is "accounting" or "expenses" or "payroll" or "access";
        }

        if (segments.Length == 2 && segments[0].Equals("online-assessments", StringComparison.OrdinalIgnoreCase)
            && segments[1].Equals("dashboard", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        if (segments.Length == 2 && segments[0].Equals("documents", StringComparison.OrdinalIgnoreCase)
            && segments[1].Equals("certificates", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Example: "/online-assessments/dashboard" skips the trailing "dashboard" and gives "online
    /// assessments"; a route made only of "dashboard" segments falls back to the whole route
    /// string.
    /// </summary>
    private static string TitleFromRoute(string route)
    {
        var segment = route.Trim('/').Split('/')
            .LastOrDefault(s => !s.Equals("dashboard", StringComparison.OrdinalIgnoreCase)) ?? route;
        return segment.Replace('-', ' ');
    }

    /// <summary>
    /// The first keyword found wins, in the order listed, and anything unmatched becomes "finance";
    /// for example "Online Fee Collection" gives "fees" because "fee" is tested before "online".
    /// </summary>
    private static string AccentFor(string title)
    {
        var t = title.ToLowerInvariant();
        if (t.Contains("attendance")) return "attendance";
        if (t.Contains("leave")) return "leave";
        if (t.Contains("payroll")) return "payroll";
        if (t.Contains("admission")) return "admissions";
        if (t.Contains("exam")) return "exams";
        if (t.Contains("fee")) return "fees";
        if (t.Contains("account")) return "accounting";
        if (t.Contains("expense")) return "expenses";
        if (t.Contains("notice")) return "notices";
        if (t.Contains("study")) return "study";
        if (t.Contains("purchase")) return "purchase";
        if (t.Contains("shop")) return "shop";
        if (t.Contains("store")) return "store";
        if (t.Contains("setting")) return "settings";
        if (t.Contains("document")) return "documents";
        if (t.Contains("lesson")) return "lesson";
        if (t.Contains("timetable")) return "timetable";
        if (t.Contains("online") || t.Contains("mcq") || t.Contains("assessment")) return "online";
        if (t.Contains("parent")) return "parent";
        if (t.Contains("communication")) return "communication";
        return "finance";
    }

    /// <summary>
    /// The constant pattern compares exactly, so after normalising only "/" and "/app" match;
    /// "/app/?x=1" normalises to "/app" and counts as the hub.
    /// </summary>
    public static bool IsMainHubRoute(string route)
    {
        var normalized = Normalize(route);
        return normalized is "/" or HubRoute;
    }

    /// <summary>
    /// Unlike the hub check, this comparison ignores case.
    /// </summary>
    public static bool IsOverviewRoute(string route) =>
        Normalize(route).Equals(OverviewRoute, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Blank, hub and overview routes are rejected before the table lookup and the shape rules of
    /// LooksLikeDashboardRoute are applied.
    /// </summary>
    public static bool IsModuleDashboardRoute(string route)
    {
        var normalized = Normalize(route);
        if (string.IsNullOrWhiteSpace(normalized) || IsMainHubRoute(normalized) || IsOverviewRoute(normalized))
        {
            return false;
        }

        return EnrichmentByRoute.ContainsKey(normalized) || LooksLikeDashboardRoute(normalized);
    }

    /// <summary>
    /// Null or blank titles are false; otherwise the trimmed title must be "Dashboard" or end in "
    /// Dashboard", so "  Exams Dashboard " is true and "Dashboards" is false.
    /// </summary>
    public static bool IsModuleDashboardMenuTitle(string? title)
    {
        if (string.IsNullOrWhiteSpace(title))
        {
            return false;
        }

        var trimmed = title.Trim();
        return trimmed.Equals("Dashboard", StringComparison.OrdinalIgnoreCase)
            || trimmed.Equals("Component Dashboard", StringComparison.OrdinalIgnoreCase)
            || trimmed.Equals("Finance Dashboard", StringComparison.OrdinalIgnoreCase)
            || trimmed.EndsWith(" Dashboard", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Copies the nine listed properties into a new entry, so the filtering above never touches the
    /// caller's objects.
    /// </summary>
    private static SidebarMenuEntry CloneEntry(SidebarMenuEntry entry) =>
        new()
        {
            Id = entry.Id,
            MenuName = entry.MenuName,
            ParentMenuId = entry.ParentMenuId,
            Route = entry.Route,
            Icon = entry.Icon,
            SortOrder = entry.SortOrder,
            Permission = entry.Permission,
            IsVisible = entry.IsVisible,
            IsActive = entry.IsActive
        };

    /// <summary>
    /// Strips query and fragment, trims, adds a leading slash and drops trailing slashes; for
    /// example " finance/payroll/?tab=1#x" becomes "/finance/payroll", a blank route becomes empty,
    /// and "//" becomes empty too.
    /// </summary>
    private static string Normalize(string route)
    {
        if (string.IsNullOrWhiteSpace(route))
        {
            return string.Empty;
        }

        var path = route.Split(['?', '#'])[0].Trim();
        if (!path.StartsWith('/'))
        {
            path = "/" + path;
        }

        return path.Equals("/", StringComparison.Ordinal) ? "/" : path.TrimEnd('/');
    }

    /// <summary>
    /// Accent is the key written to each link's Accent; a null PreferredIcon lets TryAdd fall back
    /// to the module's icon.
    /// </summary>
    private sealed record Enrichment(string Description, string Accent, string? PreferredIcon = null);
}
