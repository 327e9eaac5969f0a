/*
 * Immutable records for the catalog: one module with its route, time estimate and prerequisite
 * keys, and a titled row that groups modules for display.
 */
namespace BelbeTro.Web.Client;

public sealed record TrialJourneyModuleDefinition(
    string StepKey,
    int SortOrder,
    string StageKey,
    string StageTitle,
    string Title,
    string Icon,
    string ScreenshotKey,
    string Route,
    int EstimatedMinutes,
    IReadOnlyList<string> PrerequisiteKeys,
    string Summary,
    string Description,
    IReadOnlyList<string> Covers,
    IReadOnlyList<string> UsedBy);

public sealed record TrialJourneyModuleRow(string Title, IReadOnlyList<TrialJourneyModuleDefinition> Modules);
