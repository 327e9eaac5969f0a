/*
 * Immutable records for a product catalog: modules group workflows, journeys list steps that refer
 * to a module and a workflow by id, and premium package entries stand alone.
 */
namespace BelbeTro.Web.Client;

/// <summary>
/// HelpRoute defaults to null, so it may be left out when a workflow is created.
/// </summary>
public sealed record ProductWorkflow(
    string Id,
    string Title,
    string Route,
    string Purpose,
    IReadOnlyList<string> Benefits,
    string ScreenshotKey,
    string? HelpRoute = null);

public sealed record ProductModule(
    string Id,
    string Title,
    string Category,
    string Icon,
    string Summary,
    string Outcome,
    IReadOnlyList<string> Roles,
    IReadOnlyList<ProductWorkflow> Workflows);

/// <summary>
/// The ids are plain strings and are not checked against any module or workflow here.
/// </summary>
public sealed record ProductJourneyStep(string ModuleId, string WorkflowId, string Outcome);

public sealed record ProductJourney(
    string Id,
    string Title,
    string Icon,
    string Problem,
    string Outcome,
    string Duration,
    IReadOnlyList<string> Roles,
    IReadOnlyList<ProductJourneyStep> Steps);

public sealed record PremiumPackageModule(
    string ComponentKey,
    string Title,
    string Category,
    string Icon,
    string Summary,
    string TourPath);
