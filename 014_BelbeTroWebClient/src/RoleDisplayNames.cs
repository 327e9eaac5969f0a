/*
 * Maps Identity role names to a friendly label and a one-line summary, and tests whether a role
 * matches an admin search term. DisplayName and Summary share one case-insensitive table.
 * MatchesSearch calls both, so a search can hit a label or summary that the role name itself does
 * not contain.
 */
namespace BelbeTro.Web.Client;

/// <summary>
/// Human-readable labels for Identity role names.
/// </summary>
public static class RoleDisplayNames
{
    /// <summary>
    /// Keys are matched ignoring case, so a role stored as admin still shows as School Admin.
    /// </summary>
    private static readonly Dictionary<string, (string DisplayName, string Summary)> Map =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["SuperAdmin"] = ("Super Admin", "Platform operator — full system access."),
            ["Admin"] = ("School Admin", "School administration — same as the School Admin trial login."),
            ["Accountant"] = ("Finance", "Fees and finance — same as the Finance trial login."),
            ["Principal"] = ("Principal", "School leadership oversight."),
            ["Teacher"] = ("Teacher", "Teaching, attendance, and marks."),
            ["Student"] = ("Student", "Student portal."),
            ["Parent"] = ("Parent", "Parent portal."),
            ["Examiner"] = ("Examiner", "Exam review and approval."),
            ["HR"] = ("HR", "Attendance, leave, and payroll."),
            ["Store"] = ("Store", "Internal warehouse / store."),
            ["Shop"] = ("Shop", "School shop / POS.")
        };

    public static string DisplayName(string? roleName)
    {
        if (string.IsNullOrWhiteSpace(roleName))
        {
            return string.Empty;
        }

        // An unknown role falls back to its trimmed name, so the result is empty only for blank
        // input.
        return Map.TryGetValue(roleName.Trim(), out var entry)
            ? entry.DisplayName
            : roleName.Trim();
    }

    public static string Summary(string? roleName)
    {
        if (string.IsNullOrWhiteSpace(roleName))
        {
            return string.Empty;
        }

        // An unknown role has no summary and returns empty, which cannot contain a non-empty
        // search term.
        return Map.TryGetValue(roleName.Trim(), out var entry) ? entry.Summary : string.Empty;
    }

    /// <summary>
    /// Matches technical name, display label, or description (for admin role search).
    /// </summary>
    public static bool MatchesSearch(string? roleName, string? description, string? search)
    {
        if (string.IsNullOrWhiteSpace(search))
        {
            return true;
        }

        var term = search.Trim();
        // Example: the search "finance" matches the role Accountant through its label Finance,
        // even though the name lacks the term. A blank search matches every role.
        return roleName?.Contains(term, StringComparison.OrdinalIgnoreCase) == true ||
            DisplayName(roleName).Contains(term, StringComparison.OrdinalIgnoreCase) ||
            description?.Contains(term, StringComparison.OrdinalIgnoreCase) == true ||
            Summary(roleName).Contains(term, StringComparison.OrdinalIgnoreCase);
    }
}
