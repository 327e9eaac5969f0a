/*
 * Renders a public product tour page whose state comes entirely from route parameters: either a
 * journey id, or a module id with an optional workflow id. Each of these is resolved against the
 * static documentation catalogue every time a property reads it. From the resolved values it
 * derives the neighbouring workflows, the journey containing the current workflow, and the page
 * title, description, keywords, canonical path and robots directive. Unknown ids give a soft
 * not-found state: the page still renders, but it is marked noindex and its canonical points at
 * the module index. OnParametersSet redirects the bare tour route and non-canonical module slugs,
 * then opens the current module in the sidebar.
 */
using BelbeTro.Web.Client.Components;
using BelbeTro.Web.Client.Layout;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages;

[Layout(typeof(PublicLayout))]
[Route("/school-management-software")]
[Route("/tour")]
[Route("/tour/{ModuleId}")]
[Route("/tour/{ModuleId}/{WorkflowId}")]
[Route("/tour/journeys/{JourneyId}")]
public partial class ProductTour : ComponentBase
{
    /// <summary>
    /// These are route values, and each is null when the matched route template has no such
    /// segment.
    /// </summary>
    [Parameter] public string? ModuleId { get; set; }
    [Parameter] public string? WorkflowId { get; set; }
    [Parameter] public string? JourneyId { get; set; }

    [Inject] private NavigationManager Navigation { get; set; } = default!;

    private string searchText = string.Empty;
    private string guideMode = "detailed";
    private string previewMode = "desktop";
    /// <summary>
    /// Holds the ids of modules whose sidebar sections are open, compared with the default
    /// case-sensitive comparer. OnParametersSet adds to it and ToggleModule flips membership.
    /// </summary>
    private readonly HashSet<string> expandedModules = [];

    /// <summary>
    /// The match ignores case, and a null JourneyId matches no journey, so the result is null.
    /// </summary>
    private ProductJourney? CurrentJourney => ProductDocumentationCatalog.Journeys.FirstOrDefault(journey => journey.Id.Equals(JourneyId, StringComparison.OrdinalIgnoreCase));

    private ProductModule? CurrentModule =>
        ProductDocumentationCatalog.FindModule(ModuleId);

    private ProductWorkflow? CurrentWorkflow =>
        CurrentModule is null ? null : ProductDocumentationCatalog.FindWorkflow(CurrentModule, WorkflowId);

    /// <summary>
    /// A "reports" workflow segment counts as a gallery only when the report catalogue has entries
    /// for the module. Otherwise it falls through to normal workflow lookup.
    /// </summary>
    private bool IsReportGallery =>
        CurrentModule is not null &&
        WorkflowId?.Equals("reports", StringComparison.OrdinalIgnoreCase) == true &&
        ReportPreviewCatalog.ForProductModule(CurrentModule.Id).Count > 0;

    /// <summary>
    /// Empty or whitespace search text keeps every module. Otherwise the trimmed text is matched
    /// case-insensitively against the title, category, summary, outcome and all workflow titles and
    /// purposes.
    /// </summary>
    private IEnumerable<ProductModule> FilteredModules =>
        ProductDocumentationCatalog.Modules.Where(module =>
            string.IsNullOrWhiteSpace(searchText) ||
            SearchableText(module).Contains(searchText.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Finds the workflow's position by reference equality within its module's list, and gives -1
    /// when no module or workflow resolved.
    /// </summary>
    private int CurrentWorkflowIndex => CurrentModule is null || CurrentWorkflow is null ? -1 :
        CurrentModule.Workflows.Select((workflow, index) => (workflow, index)).First(item => item.workflow == CurrentWorkflow).index;

    private ProductWorkflow? PreviousWorkflow => CurrentWorkflowIndex > 0 ? CurrentModule?.Workflows[CurrentWorkflowIndex - 1] : null;

    /// <summary>
    /// Returns null at the last index. For example, with four workflows, index 3 has no next.
    /// </summary>
    private ProductWorkflow? NextWorkflow => CurrentModule is not null && CurrentWorkflowIndex >= 0 && CurrentWorkflowIndex < CurrentModule.Workflows.Count - 1
        ? CurrentModule.Workflows[CurrentWorkflowIndex + 1]
        : null;

    /// <summary>
    /// Takes the first journey having a step for this module and workflow, comparing ids with
    /// case-sensitive equality.
    /// </summary>
    private ProductJourney? JourneyForCurrentWorkflow => CurrentModule is not null && CurrentWorkflow is not null
        ? ProductDocumentationCatalog.Journeys.FirstOrDefault(journey => journey.Steps.Any(step => step.ModuleId == CurrentModule.Id && step.WorkflowId == CurrentWorkflow.Id))
        : null;

    private int JourneyStepIndex => JourneyForCurrentWorkflow is not null && CurrentModule is not null && CurrentWorkflow is not null
        ? JourneyForCurrentWorkflow.Steps.Select((step, index) => (step, index)).First(item => item.step.ModuleId == CurrentModule.Id && item.step.WorkflowId == CurrentWorkflow.Id).index
        : -1;
    /// <summary>
    /// The title is chosen in this order: journey, report gallery, workflow, module, then a fixed
    /// fallback. Each dynamic title is clipped to 60 characters.
    /// </summary>
    private string PageTitleText => CurrentJourney is not null
        ? ClipMeta($"{CurrentJourney.Title} | BelbeTros365", 60)
        : IsReportGallery && CurrentModule is not null
            ? ClipMeta($"{CurrentModule.Title} reports | BelbeTros365", 60)
            : CurrentWorkflow is not null && CurrentModule is not null
                ? ClipMeta($"{CurrentWorkflow.Title} | {CurrentModule.Title} | BelbeTros365", 60)
                : CurrentModule is not null
                    ? ClipMeta($"{CurrentModule.Title} school management software | BelbeTros365", 60)
                    : "School ERP modules | BelbeTros365";

    /// <summary>
    /// Uses the same priority as the title but clips to 155 characters, the usual search snippet
    /// length.
    /// </summary>
    private string SeoDescription => ClipMeta(CurrentJourney is not null
        ? $"{CurrentJourney.Title}: {CurrentJourney.Problem} {CurrentJourney.Outcome}"
        : IsReportGallery && CurrentModule is not null
            ? ReportGalleryDescription(CurrentModule)
        : CurrentWorkflow is not null && CurrentModule is not null
            ? $"{CurrentWorkflow.Title} in BelbeTros365 {CurrentModule.Title}. {CurrentWorkflow.Purpose}"
            : CurrentModule is not null
                ? $"{CurrentModule.Title} school management workflows in BelbeTros365. {CurrentModule.Summary} {CurrentModule.Outcome}"
                : "Explore BelbeTros365 school and college management modules, workflows, and guided operational journeys developed by Northwind Studio.", 155);

    private string SeoKeywords => IsReportGallery && CurrentModule is not null
        ? SeoKeywordCatalog.ForModule(CurrentModule.Title + " reports", CurrentModule.Category)
        : CurrentModule is not null
        ? SeoKeywordCatalog.ForModule(CurrentModule.Title, CurrentModule.Category)
        : "school management software modules, school ERP features, admissions software, attendance software, fee management software, BelbeTros365 tour";

    /// <summary>
    /// The workflow path is tested before the gallery path, so a resolved workflow wins.
    /// </summary>
    private string SeoCanonicalPath => IsSoftNotFound
        ? "/school-management-software"
        : CurrentJourney is not null
        ? "/tour/journeys/" + CurrentJourney.Id
        : CurrentWorkflow is not null && CurrentModule is not null
        ? ProductDocumentationCatalog.TourPath(CurrentModule.Id, CurrentWorkflow.Id)
        : IsReportGallery && CurrentModule is not null
            ? ProductDocumentationCatalog.TourPath(CurrentModule.Id, "reports")
        : CurrentModule is not null
            ? ProductDocumentationCatalog.TourPath(CurrentModule.Id)
            : "/school-management-software";

    private string SeoRobots => IsSoftNotFound
        ? "noindex, follow"
        : "index, follow, max-image-preview:large, max-snippet:-1, max-video-preview:-1";

    /// <summary>
    /// There are three cases: a journey id that is unknown; a module id that is unknown while no
    /// journey id is given; or a workflow id under a known module that is neither a workflow nor a
    /// report gallery.
    /// </summary>
    private bool IsSoftNotFound =>
        (!string.IsNullOrWhiteSpace(JourneyId) && CurrentJourney is null) ||
        (!string.IsNullOrWhiteSpace(ModuleId) && CurrentModule is null && string.IsNullOrWhiteSpace(JourneyId)) ||
        CurrentModule is not null && !string.IsNullOrWhiteSpace(WorkflowId) && CurrentWorkflow is null && !IsReportGallery;

    private static string ReportGalleryDescription(ProductModule module)
    {
        var reports = ReportPreviewCatalog.ForProductModule(module.Id);
        var examples = string.Join(", ", reports.Take(3).Select(report => report.Name));
        // With five reports, for example, three names are listed and " plus 2 further … reports"
        // is appended.
        var remainder = reports.Count > 3 ? $" plus {reports.Count - 3} further {module.Title.ToLowerInvariant()} reports" : string.Empty;
        return $"BelbeTros365 {module.Title} report gallery with first-page sample outputs and demonstration data, including {examples}{remainder}.";
    }

    private static string ClipMeta(string value, int max)
    {
        // Given 70 characters and a max of 60, the last space at or before index 60 is found. If
        // it lies at 52, the first 52 characters plus an ellipsis are kept. If no space lies
        // beyond index 40, the text is cut hard at 60.
        if (string.IsNullOrWhiteSpace(value) || value.Length <= max) return value;
        var split = value.LastIndexOf(' ', max);
        return value[..(split > 40 ? split : max)].TrimEnd() + "…";
    }

    private static string SearchableText(ProductModule module) =>
        $"{module.Title} {module.Category} {module.Summary} {module.Outcome} {string.Join(' ', module.Workflows.Select(workflow => $"{workflow.Title} {workflow.Purpose}"))}";

    /// <summary>
    /// Maps an application route to the tour page of the first workflow whose Route matches it
    /// case-insensitively. With no match it falls back to the module index.
    /// </summary>
    private static string FindTourRoute(string applicationRoute)
    {
        var match = ProductDocumentationCatalog.Modules
            .SelectMany(module => module.Workflows.Select(workflow => new { Module = module, Workflow = workflow }))
            .FirstOrDefault(item => item.Workflow.Route.Equals(applicationRoute, StringComparison.OrdinalIgnoreCase));
        return match is null ? "/school-management-software" : ProductDocumentationCatalog.TourPath(match.Module.Id, match.Workflow.Id);
    }

    protected override void OnParametersSet()
    {
        // Both "/tour" and "/tour/" redirect to the index, and replace keeps the bare route out of
        // history.
        if (Navigation.ToAbsoluteUri(Navigation.Uri).AbsolutePath.TrimEnd('/').Equals("/tour", StringComparison.OrdinalIgnoreCase))
        {
            Navigation.NavigateTo("/school-management-software", replace: true);
            return;
        }

        if (!string.IsNullOrWhiteSpace(ModuleId))
        {
            var canonical = ProductDocumentationCatalog.ToTourSlug(ModuleId);
            // When the module segment differs from its canonical slug, the page redirects to the
            // canonical path and keeps the workflow. Returning early skips expanding a module for
            // the outdated URL.
            if (!ModuleId.Equals(canonical, StringComparison.OrdinalIgnoreCase))
            {
                Navigation.NavigateTo(ProductDocumentationCatalog.TourPath(ModuleId, WorkflowId), replace: true);
                return;
            }
        }

        // Adding an id that is already present leaves the set unchanged.
        if (CurrentModule is not null) expandedModules.Add(CurrentModule.Id);
    }

    private void ToggleModule(string moduleId)
    {
        // Add returns false when the id is already present, so a second click closes the section.
        if (!expandedModules.Add(moduleId)) expandedModules.Remove(moduleId);
    }
}
