/*
 * Keeps the module and work item a user last entered so a page can link back; Enter stores all
 * three values, Clear empties them, and ReturnRoute uses the module route only while a key is
 * stored.
 */
namespace BelbeTro.Web.Client;

/// <summary>
/// Remembers which registered work item the user opened from a suite module page.
/// </summary>
public sealed class TrialJourneyReturnState
{
    public string? ModuleKey { get; private set; }

    public string? ModuleTitle { get; private set; }

    public string? WorkItemTitle { get; private set; }

    /// <summary>
    /// Only ModuleKey decides this, so a blank or whitespace key reads as inactive even when titles
    /// are set.
    /// </summary>
    public bool IsActive => !string.IsNullOrWhiteSpace(ModuleKey);

    /// <summary>
    /// An empty or whitespace key falls back to "/trial-journey".
    /// </summary>
    public string ReturnRoute =>
        !string.IsNullOrWhiteSpace(ModuleKey)
            ? TrialJourneyWorkItemCatalog.ModulePageRoute(ModuleKey)
            : "/trial-journey";

    public void Enter(string moduleKey, string moduleTitle, string workItemTitle)
    {
        ModuleKey = moduleKey;
        ModuleTitle = moduleTitle;
        WorkItemTitle = workItemTitle;
    }

    public void Clear()
    {
        ModuleKey = null;
        ModuleTitle = null;
        WorkItemTitle = null;
    }
}
