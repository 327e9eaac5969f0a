/*
 * Code-behind for a Blazor page that shows one module of the trial journey, loads its progress
 * from the API and lets the user start or complete work items and the module itself. Loading waits
 * until the API client is initialized on first render, and later parameter changes reload it. Each
 * server response is merged into the journey state, falling back to the current journey when the
 * response is null. A busy flag blocks overlapping start and complete calls.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

namespace BelbeTro.Web.Client.Pages
{
    public partial class TrialJourneyModule
    {
        [Parameter]
        public string ModuleKey { get; set; } = string.Empty;

        [Inject]
        private TrialJourneyReturnState JourneyReturn { get; set; } = default!;

        [Inject]
        private NavigationManager Navigation { get; set; } = default!;

        [Inject]
        private BelbeTroApiClient ApiClient { get; set; } = default!;

        private TrialJourneyResponse? journey;
        private TrialJourneyModuleDefinition? module;
        private TrialJourneyWorkItemDefinition? detailItem;
        private bool busy;
        private bool loading = true;
        /// <summary>
        /// Set only after ApiClient.InitializeAsync finishes on first render; until then
        /// OnParametersSetAsync skips loading, because parameters are set before that first render.
        /// </summary>
        private bool initialized;

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!firstRender)
            {
                return;
            }

            await ApiClient.InitializeAsync();
            initialized = true;
            await LoadAsync();
            // Blazor does not re-render after OnAfterRenderAsync on its own, so this call is
            // needed to show the loaded data.
            StateHasChanged();
        }

        protected override async Task OnParametersSetAsync()
        {
            if (!initialized)
            {
                return;
            }

            await LoadAsync();
        }

        private async Task LoadAsync()
        {
            loading = true;
            module = TrialJourneyModuleCatalog.Find(ModuleKey);
            // Each load clears any return point saved by an earlier visit to a work item.
            JourneyReturn.Clear();

            // Outside a trial session no request is made and the journey stays as it was.
            if (ApiClient.IsTrialSession)
            {
                var response = await ApiClient.GetTrialJourneyAsync();
                journey = TrialJourneyClientMapper.Merge(response);
                // If the catalog has no module for the key, the raw ModuleKey is used to look up
                // progress.
                var progress = ProgressFor(module?.StepKey ?? ModuleKey);
                
                // Starts the step automatically only when it is unlocked and not yet in progress,
                // completed or skipped; for example, an unlocked step with status "NotStarted"
                // triggers a start call, while "InProgress" does not.
                if (module is not null && progress?.IsUnlocked == true && progress.Status is not ("Completed" or "Skipped" or "InProgress"))
                {
                    response = await ApiClient.StartTrialJourneyStepAsync(module.StepKey);
                    journey = TrialJourneyClientMapper.Merge(response ?? journey);
                }
            }

            loading = false;
        }

        private void BackToMap()
        {
            Navigation.NavigateTo("/trial-journey", false);
        }

        private void OpenDetails(TrialJourneyWorkItemDefinition item)
        {
            detailItem = item;
        }

        private void CloseDetails()
        {
            detailItem = null;
        }

        private async Task StartWorkItemAsync(TrialJourneyWorkItemDefinition item)
        {
            if (module is null || busy)
            {
                return;
            }

            busy = true;
            try
            {
                var response = await ApiClient.StartTrialJourneyWorkItemAsync(module.StepKey, item.WorkItemKey);
                journey = TrialJourneyClientMapper.Merge(response ?? journey);
                // Records the step and the titles in the injected return state before navigating
                // to the work item's live route.
                JourneyReturn.Enter(module.StepKey, module.Title, item.Title);
                CloseDetails();
                Navigation.NavigateTo(TrialJourneyWorkItemCatalog.LiveRoute(item.Route, module.StepKey), false);
            }
            finally
            {
                busy = false;
            }
        }

        private async Task CompleteWorkItemAsync(TrialJourneyWorkItemDefinition item)
        {
            if (module is null || busy)
            {
                return;
            }

            busy = true;
            try
            {
                var response = await ApiClient.CompleteTrialJourneyWorkItemAsync(module.StepKey, item.WorkItemKey);
                journey = TrialJourneyClientMapper.Merge(response ?? journey);
                // Closes the detail panel only if it shows the item just completed, comparing keys
                // case-insensitively.
                if (detailItem?.WorkItemKey.Equals(item.WorkItemKey, StringComparison.OrdinalIgnoreCase) == true)
                {
                    CloseDetails();
                }
            }
            finally
            {
                busy = false;
            }
        }

        private async Task CompleteModuleAsync()
        {
            if (module is null || busy)
            {
                return;
            }

            busy = true;
            try
            {
                var response = await ApiClient.CompleteTrialJourneyStepAsync(module.StepKey);
                journey = TrialJourneyClientMapper.Merge(response ?? journey);
            }
            finally
            {
                busy = false;
            }
        }

        /// <summary>
        /// Returns null for a blank key or when no journey is loaded; otherwise returns the first
        /// step whose key matches case-insensitively.
        /// </summary>
        private TrialJourneyStepResponse? ProgressFor(string stepKey) =>
            string.IsNullOrWhiteSpace(stepKey)
                ? null
                : journey?.Steps.FirstOrDefault(step => step.StepKey.Equals(stepKey, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Returns null while no module is resolved; otherwise looks the item up within the
        /// module's step.
        /// </summary>
        private TrialJourneyWorkItemResponse? WorkProgress(string workItemKey) =>
            module is not null
                ? TrialJourneyClientMapper.WorkItem(journey, module.StepKey, workItemKey)
                : null;
    }
}
