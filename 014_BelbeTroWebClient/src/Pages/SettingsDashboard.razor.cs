/*
 * Blazor page at /settings that initializes the API client once after its first render, then
 * re-renders so access reflects the session roles.
 */
using Microsoft.AspNetCore.Components;

namespace BelbeTro.Web.Client.Pages;

[Route("/settings")]
public partial class SettingsDashboard : ComponentBase
{
    private bool initialized;

    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Re-evaluated on every render, so it picks up roles once the session loads; with no session,
    /// null roles are passed.
    /// </summary>
    private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/settings", ApiClient.Session?.Roles);

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender || initialized)
        {
            return;
        }

        initialized = true;
        await ApiClient.InitializeAsync();
        // OnAfterRenderAsync does not trigger a render by itself, so this forces one after
        // initialization.
        StateHasChanged();
    }
}
