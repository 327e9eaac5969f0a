/*
 * Code-behind for a Blazor page that grants and revokes direct permissions for a chosen user and
 * sets which active campuses that user is scoped to. On first render it initializes the API client
 * and, if the session passes the route check, loads user, permission and campus options in
 * parallel. Choosing a user reloads that user's permission assignments and campus set. A grant or
 * revoke reloads them only on success, while campus checkboxes edit a local set that is sent only
 * when saved. Each action records a status message and an error flag for display.
 */
using Microsoft.AspNetCore.Components;

namespace BelbeTro.Web.Client.Pages;

public partial class UserPermissions
{
    [global::Microsoft.AspNetCore.Components.InjectAttribute] private BelbeTroApiClient ApiClient { get; set; } = null!;
    private IReadOnlyCollection<IdentityOptionResponse> users = Array.Empty<IdentityOptionResponse>();
    private IReadOnlyCollection<IdentityOptionResponse> permissions = Array.Empty<IdentityOptionResponse>();
    private IReadOnlyCollection<CampusResponse> campuses = Array.Empty<CampusResponse>();
    private List<UserPermissionResponse> assignments = [];
    /// <summary>
    /// Campus ids checked for the selected user; checkbox toggles change only this local set until
    /// SaveCampusesAsync sends it.
    /// </summary>
    private HashSet<long> selectedCampusIds = [];
    private bool initialized;
    private bool isSaving;
    private long selectedUserId;
    private long selectedPermissionId;
    private string? status;
    private bool statusIsError;

    private bool IsReady => ApiClient.IsAuthenticated;

    private bool HasAccess =>
        RoleAccessMatrix.CanAccessRoute("/security/user-permissions", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Loading runs once: initialized is set before any await, so a later render during loading
        // returns here.
        if (!firstRender || initialized)
        {
            return;
        }

        initialized = true;
        await ApiClient.InitializeAsync();
        // Without access the option lists stay empty arrays, but the page still re-renders below.
        if (HasAccess)
        {
            var usersTask = ApiClient.GetSecurityUserOptionsAsync();
            var permissionsTask = ApiClient.GetSecurityPermissionOptionsAsync();
            var campusesTask = ApiClient.GetCampusesAsync();
            await Task.WhenAll(usersTask, permissionsTask, campusesTask);
            users = await usersTask;
            permissions = await permissionsTask;
            // Inactive campuses are dropped here, so they never appear as checkbox choices.
            campuses = (await campusesTask).Where(campus => campus.IsActive).ToArray();
        }

        StateHasChanged();
    }

    private async Task LoadAssignmentsAsync()
    {
        // An id of zero or below means no user is chosen; clearing both collections keeps a
        // previous user's data off screen.
        if (selectedUserId <= 0)
        {
            assignments = [];
            selectedCampusIds = [];
            return;
        }

        // Both requests start before the await so they run concurrently.
        var permissionsTask = ApiClient.GetSecurityUserPermissionsAsync(selectedUserId);
        var campusesTask = ApiClient.GetSecurityUserCampusesAsync(selectedUserId);
        await Task.WhenAll(permissionsTask, campusesTask);
        assignments = (await permissionsTask).ToList();
        selectedCampusIds = (await campusesTask).Select(campus => campus.CampusId).ToHashSet();
    }

    private async Task ChangeUserAsync()
    {
        status = null;
        await LoadAssignmentsAsync();
    }

    private async Task GrantAsync()
    {
        // For example, user 5 with permission 0 stops here with an error status, and no request is
        // sent.
        if (selectedUserId <= 0 || selectedPermissionId <= 0)
        {
            status = "Select both a user and permission.";
            statusIsError = true;
            return;
        }

        isSaving = true;
        var success = await ApiClient.AssignSecurityUserPermissionAsync(new AssignUserPermissionRequest(selectedUserId, selectedPermissionId));
        isSaving = false;
        status = success
            ? "Permission granted. It applies on the user's next login or token refresh."
            : "Permission grant failed.";
        statusIsError = !success;
        if (success)
        {
            // The list is reloaded only after a successful grant, so a failure leaves the shown
            // assignments as they were.
            await LoadAssignmentsAsync();
        }
    }

    private async Task RevokeAsync(UserPermissionResponse assignment)
    {
        // The revoke targets the currently selected user; only the permission id comes from the
        // clicked row.
        var success = await ApiClient.RevokeSecurityUserPermissionAsync(selectedUserId, assignment.PermissionId);
        status = success ? "Direct permission revoked." : "Permission revoke failed.";
        statusIsError = !success;
        if (success)
        {
            await LoadAssignmentsAsync();
        }
    }

    private void ToggleCampus(long campusId, ChangeEventArgs args)
    {
        // Any value other than boolean true, including null, counts as unchecked; removing an id
        // that is absent changes nothing.
        if (args.Value is bool isSelected && isSelected)
        {
            selectedCampusIds.Add(campusId);
            return;
        }

        selectedCampusIds.Remove(campusId);
    }

    private async Task SaveCampusesAsync()
    {
        isSaving = true;
        // The whole current set is sent as an array, not the individual toggles, and assignments
        // are not reloaded afterward.
        var success = await ApiClient.SetSecurityUserCampusesAsync(selectedUserId, selectedCampusIds.ToArray());
        isSaving = false;
        status = success ? "Campus scope saved and enforced immediately." : "Campus scope update failed.";
        statusIsError = !success;
    }
}
