/*
 * Rebuilds a journey response from whatever the server returned so that the step list always
 * follows the module catalog, then derives covered counts, percentage, minutes and the next step
 * from that list. The helpers below find a single work item, test for coverage, and turn statuses
 * and minute totals into display text. Completed and Skipped both count as covered throughout.
 */
using TrialJourneyApi = BelbeTro.Identity.Trials.TrialJourneyResponse;
using TrialJourneyStepResponse = BelbeTro.Identity.Trials.TrialJourneyStepResponse;
using TrialJourneyWorkItemResponse = BelbeTro.Identity.Trials.TrialJourneyWorkItemResponse;

namespace BelbeTro.Web.Client;

public static class TrialJourneyClientMapper
{
    /// <summary>
    /// A null response yields every catalog module as NotStarted, with the header fields falling
    /// back to 0, empty strings and NotStarted.
    /// </summary>
    public static TrialJourneyApi Merge(TrialJourneyApi? loaded)
    {
        // If two loaded steps have keys that differ only by case, ToDictionary throws; loaded
        // steps that have no catalog module are ignored from here on.
        var progressByKey = (loaded?.Steps ?? Array.Empty<TrialJourneyStepResponse>())
            .ToDictionary(step => step.StepKey, StringComparer.OrdinalIgnoreCase);

        var statusByModuleKey = TrialJourneyModuleCatalog.Modules
            .ToDictionary(
                module => module.StepKey,
                module => progressByKey.TryGetValue(module.StepKey, out var existing)
                    ? existing.Status
                    : "NotStarted",
                StringComparer.OrdinalIgnoreCase);

        // A step unlocks only when each of its prerequisite keys is in this set, so a prerequisite
        // missing from the catalog never counts as covered; CORE has no prerequisites and is
        // always unlocked.
        var covered = statusByModuleKey
            .Where(pair => pair.Value is "Completed" or "Skipped")
            .Select(pair => pair.Key)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        var allSteps = TrialJourneyModuleCatalog.Modules
            .Select(module =>
            {
                // Only the status and timestamps come from the server; every other field comes
                // from the catalog entry.
                progressByKey.TryGetValue(module.StepKey, out var existing);
                var status = existing?.Status ?? "NotStarted";
                return new TrialJourneyStepResponse(
                    module.StepKey,
                    module.SortOrder,
                    module.StageKey,
                    module.StageTitle,
                    module.Title,
                    module.Summary,
                    module.Description,
                    module.Route,
                    module.EstimatedMinutes,
                    false,
                    null,
                    module.Summary,
                    module.Description,
                    status,
                    existing?.StartedAt,
                    existing?.CompletedAt,
                    existing?.LastVisitedAt,
                    string.Join(',', module.PrerequisiteKeys))
                {
                    IsUnlocked = module.PrerequisiteKeys.All(covered.Contains),
                };
            })
            .ToList();

        // Work items are carried over unchanged and in server order, without being checked against
        // the catalog.
        var workItems = (loaded?.WorkItems ?? Array.Empty<TrialJourneyWorkItemResponse>())
            .Select(item => new TrialJourneyWorkItemResponse(
                item.ModuleKey,
                item.WorkItemKey,
                item.Status,
                item.StartedAt,
                item.CompletedAt,
                item.LastVisitedAt))
            .ToList();

        var completedSteps = allSteps.Count(step => step.Status is "Completed" or "Skipped");
        var remainingSteps = allSteps.Where(step => step.Status is not ("Completed" or "Skipped")).ToArray();
        // The percentage uses Math.Round's default round-half-to-even: 5 of 22 covered is 22.7 and
        // becomes 23, while 1 of 8 is 12.5 and becomes 12. The next step is the first uncovered
        // step in catalog order that is unlocked, otherwise the first uncovered step, otherwise
        // null once everything is covered.
        return new TrialJourneyApi(
            loaded?.LeadId ?? 0,
            loaded?.SchoolName ?? string.Empty,
            loaded?.ContactName ?? string.Empty,
            loaded?.Email ?? string.Empty,
            loaded?.JourneyStatus ?? "NotStarted",
            completedSteps,
            remainingSteps.Length,
            allSteps.Count,
            allSteps.Count == 0 ? 0 : (int)Math.Round(100d * completedSteps / allSteps.Count),
            remainingSteps.Sum(step => step.EstimatedMinutes),
            allSteps.Sum(step => step.EstimatedMinutes),
            remainingSteps.FirstOrDefault(step => step.IsUnlocked)?.StepKey ?? remainingSteps.FirstOrDefault()?.StepKey,
            loaded?.LastActivityAt,
            loaded?.ReminderSentAt,
            loaded?.CompletedAt,
            allSteps,
            workItems);
    }

    /// <summary>
    /// Returns the first work item whose module key and work item key both match, ignoring case, or
    /// null when the journey is null or nothing matches.
    /// </summary>
    public static TrialJourneyWorkItemResponse? WorkItem(
        TrialJourneyApi? journey,
        string moduleKey,
        string workItemKey)
    {
        return (journey?.WorkItems ?? Array.Empty<TrialJourneyWorkItemResponse>()).FirstOrDefault(item =>
            item.ModuleKey.Equals(moduleKey, StringComparison.OrdinalIgnoreCase) &&
            item.WorkItemKey.Equals(workItemKey, StringComparison.OrdinalIgnoreCase));
    }

    public static bool IsCovered(TrialJourneyStepResponse? progress)
    {
        return progress?.Status is "Completed" or "Skipped";
    }

    public static bool IsCovered(TrialJourneyWorkItemResponse? progress)
    {
        return progress?.Status is "Completed" or "Skipped";
    }

    /// <summary>
    /// The status match is case-sensitive, and unlocked only matters for statuses other than the
    /// three named ones, so NotStarted becomes Locked or Ready.
    /// </summary>
    public static string StatusLabel(string status, bool unlocked)
    {
        return status switch
        {
            "Completed" => "Covered",
            "Skipped" => "Skipped",
            "InProgress" => "In progress",
            _ when !unlocked => "Locked",
            _ => "Ready",
        };
    }

    /// <summary>
    /// Values below 60, including negative ones, are shown as plain minutes; larger values are
    /// shown as whole hours plus leftover minutes, so 144 gives 2h 24m and 60 gives 1h 0m.
    /// </summary>
    public static string FormatMinutes(int minutes)
    {
        if (minutes < 60)
            return $"{minutes} min";

        return $"{minutes / 60}h {minutes % 60}m";
    }
}
