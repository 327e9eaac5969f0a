/*
 * Blazor page that, once a trial session is confirmed after first render, loads the trial journey,
 * merges it through TrialJourneyClientMapper and lets the user start, complete or skip steps. Each
 * action calls the API, replaces the journey with the merged result, or re-merges the current one
 * when the call returns null. The shared busy flag drops any action requested while another runs,
 * and starting a step then navigates to that module's page.
 */
using BelbeTro.Web.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Linq;
using System.Threading.Tasks;

namespace BelbeTro.Web.Client.Pages;

[Route("/trial-journey")]
[Route("/trial_journey")]
public partial class TrialJourney : ComponentBase
{
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;
    private bool loading = true;
    private TrialJourneyResponse? journey;
    private TrialJourneyModuleDefinition? detailModule;
    private bool busy;

    /// <summary>
    /// Counts unlocked steps that are neither completed nor skipped; for example three unlocked
    /// steps with one completed give 2, and no journey gives 0.
    /// </summary>
    private int UnlockedCount => journey?.Steps.Count(step => step.IsUnlocked && step.Status != "Completed" && step.Status != "Skipped") ?? 0;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
        {
            return;
        }

        // A non-trial session leaves journey null but still clears loading.
        await ApiClient.InitializeAsync();
        if (ApiClient.IsTrialSession)
        {
            journey = MergeWithCatalog(await ApiClient.GetTrialJourneyAsync());
        }

        loading = false;
        // Loading happens after render, so an explicit re-render is needed to show the result.
        StateHasChanged();
    }

    private void OpenDetails(TrialJourneyModuleDefinition module) => detailModule = module;
    private void CloseDetails() => detailModule = null;

    private async Task StartAsync(TrialJourneyModuleDefinition module)
    {
        var progress = ProgressFor(module.StepKey);
        // A step with no progress entry may still start; only a known, locked step is refused.
        if (busy || (progress is not null && !progress.IsUnlocked))
        {
            return;
        }

        busy = true;
        try
        {
            var started = await ApiClient.StartTrialJourneyStepAsync(module.StepKey);
            journey = MergeWithCatalog(started ?? journey);
            Navigation.NavigateTo(TrialJourneyWorkItemCatalog.ModulePageRoute(module.StepKey), forceLoad: false);
        }
        finally
        {
            busy = false;
        }
    }

    private async Task CompleteAsync(string stepKey)
    {
        if (busy)
        {
            return;
        }

        busy = true;
        try
        {
            var completed = await ApiClient.CompleteTrialJourneyStepAsync(stepKey);
            journey = MergeWithCatalog(completed ?? journey);
            // Only closes the details panel when it shows this step, compared ignoring case.
            if (detailModule?.StepKey.Equals(stepKey, System.StringComparison.OrdinalIgnoreCase) == true)
            {
                CloseDetails();
            }
        }
        finally
        {
            busy = false;
        }
    }

    private async Task SkipAsync(string stepKey)
    {
        if (busy)
        {
            return;
        }

        busy = true;
        try
        {
            var skipped = await ApiClient.SkipTrialJourneyStepAsync(stepKey);
            journey = MergeWithCatalog(skipped ?? journey);
            // Skipping closes the panel whichever module it shows.
            CloseDetails();
        }
        finally
        {
            busy = false;
        }
    }

    /// <summary>
    /// Null when no journey is loaded or no step key matches ignoring case.
    /// </summary>
    private TrialJourneyStepResponse? ProgressFor(string stepKey)
        => journey?.Steps.FirstOrDefault(step => step.StepKey.Equals(stepKey, System.StringComparison.OrdinalIgnoreCase));

    private static bool IsCovered(TrialJourneyStepResponse? progress) => TrialJourneyClientMapper.IsCovered(progress);
    private static string StatusLabel(TrialJourneyStepResponse? progress, bool unlocked) => TrialJourneyClientMapper.StatusLabel(progress?.Status, unlocked);
    private static TrialJourneyResponse MergeWithCatalog(TrialJourneyResponse loaded) => TrialJourneyClientMapper.Merge(loaded);
    private static string FormatMinutes(int minutes) => TrialJourneyClientMapper.FormatMinutes(minutes);
}
