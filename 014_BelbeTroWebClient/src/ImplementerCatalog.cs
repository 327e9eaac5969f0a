/*
 * Holds the guide step a user is currently on, plus records that describe tracks and their steps.
 * Enter copies one step's texts and the next step's key into the state, and Clear sets every field
 * back to null. The route properties build paths under /implement from the keys. They fall back to
 * the base path when a key is blank.
 */
namespace BelbeTro.Web.Client;

public sealed class ImplementerCoachState
{
    public string? TrackKey { get; private set; }
    public string? StepKey { get; private set; }
    public string? TrackTitle { get; private set; }
    public string? StepTitle { get; private set; }
    public string? MainTask { get; private set; }
    public string? WhyThisForm { get; private set; }
    public string? MenuPath { get; private set; }
    public string? NextStepKey { get; private set; }
    /// <summary>
    /// Both keys must be non-blank; a key of only whitespace counts as missing.
    /// </summary>
    public bool IsActive => !string.IsNullOrWhiteSpace(TrackKey) && !string.IsNullOrWhiteSpace(StepKey);
    /// <summary>
    /// Example: track "sales" and step "quotes" give "/implement/sales/quotes".
    /// </summary>
    public string GuideRoute => IsActive ? $"/implement/{TrackKey}/{StepKey}" : "/implement";
    public string TrackRoute => !string.IsNullOrWhiteSpace(TrackKey) ? $"/implement/{TrackKey}" : "/implement";
    /// <summary>
    /// Null when either key is blank.
    /// </summary>
    public string? NextStepRoute => !string.IsNullOrWhiteSpace(TrackKey) && !string.IsNullOrWhiteSpace(NextStepKey)
        ? $"/implement/{TrackKey}/{NextStepKey}"
        : null;

    /// <summary>
    /// No checks run here, so blank keys leave IsActive false even after this call.
    /// </summary>
    public void Enter(
        string trackKey,
        string stepKey,
        string trackTitle,
        string stepTitle,
        string mainTask,
        string whyThisForm,
        string menuPath,
        string? nextStepKey)
    {
        TrackKey = trackKey;
        StepKey = stepKey;
        TrackTitle = trackTitle;
        StepTitle = stepTitle;
        MainTask = mainTask;
        WhyThisForm = whyThisForm;
        MenuPath = menuPath;
        NextStepKey = nextStepKey;
    }

    public void Clear()
    {
        TrackKey = null;
        StepKey = null;
        TrackTitle = null;
        StepTitle = null;
        MainTask = null;
        WhyThisForm = null;
        MenuPath = null;
        NextStepKey = null;
    }
}

/// <summary>
/// MenuPath is a list here, but Enter takes the menu path as one string.
/// </summary>
public sealed record ImplementerStepDefinition(
    string StepKey,
    string Title,
    string MainTask,
    string WhyThisForm,
    string Caption,
    string Route,
    IReadOnlyList<string> MenuPath,
    IReadOnlyList<string> HowToSteps,
    int EstimatedMinutes,
    string? HelpRoute = null,
    string? ScreenshotKey = null);

public sealed record ImplementerTrackDefinition(
    string TrackKey,
    string Title,
    string Outcome,
    string Icon,
    string Accent,
    IReadOnlyList<string> SuggestRoles,
    IReadOnlyList<ImplementerStepDefinition> Steps);
