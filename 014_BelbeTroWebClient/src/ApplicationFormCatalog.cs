namespace BelbeTro.Web.Client;

/// <summary>
/// One row of the application form catalog. Mutable because the settings page binds its inputs
/// straight to these properties; IsDeleted hides a row until the catalog is saved.
/// </summary>
public sealed class ApplicationFormCatalogEntry
{
    public string Key { get; set; } = string.Empty;
    public string ComponentName { get; set; } = string.Empty;
    public string ModuleName { get; set; } = string.Empty;
    public string FormName { get; set; } = string.Empty;
    public string Location { get; set; } = string.Empty;
    public bool IsDeleted { get; set; }
}

public static class ApplicationFormCatalog
{
    /// <summary>
    /// One entry per routed form that has contextual help: the help topic gives the component and
    /// form name, the first route segment the module. Public pages have no help topic and are left
    /// out.
    /// </summary>
    public static IReadOnlyList<ApplicationFormCatalogEntry> CreateDefault() =>
        ContextualHelpCatalog.CoveredRouteTemplates
            .Order(StringComparer.OrdinalIgnoreCase)
            .Select(route => (Route: route, Topic: (HelpTopic?)ContextualHelpCatalog.Resolve(route)))
            .Where(item => item.Topic is not null)
            .Select(item => new ApplicationFormCatalogEntry
            {
                Key = item.Route,
                ComponentName = item.Topic!.Module,
                ModuleName = ModuleName(item.Route),
                FormName = item.Topic.Title,
                Location = item.Route
            })
            .ToList();

    /// <summary>
    /// "/fees/entry" gives "Fees", "/settings/student-code" gives "Settings", "/" gives "Home".
    /// </summary>
    private static string ModuleName(string route)
    {
        var segment = route.Trim('/').Split('/')[0];
        if (segment.Length == 0) return "Home";
        var words = segment.Split('-', '_', StringSplitOptions.RemoveEmptyEntries);
        return string.Join(' ', words.Select(word => char.ToUpperInvariant(word[0]) + word[1..]));
    }
}
