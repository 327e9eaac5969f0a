/*
 * Immutable request records holding the keys for a journey step or a module's work item.
 */
namespace BelbeTro.Identity.Trials;

public sealed record TrialJourneyStepRequest(string StepKey);

public sealed record TrialJourneyWorkItemRequest(string ModuleKey, string WorkItemKey);
