namespace BelbeTro.Web.Client;

/// <summary>
/// A real screen or process inside a suite module.
/// </summary>
public sealed record TrialJourneyWorkItemDefinition(
    string WorkItemKey,
    string Title,
    string Icon,
    string Route,
    string ScreenshotKey,
    int EstimatedMinutes,
    string Summary,
    string Description,
    IReadOnlyList<string> Covers,
    IReadOnlyList<string> HowToUse);
