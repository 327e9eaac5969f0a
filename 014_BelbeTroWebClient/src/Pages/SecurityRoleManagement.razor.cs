/*
 * Code-behind for the role management page, which lists security roles, edits them and maps each
 * role's permissions onto a component → module → form tree. On the first render it checks route
 * access, then loads roles and the sidebar menu together, builds the form tree and selects a role.
 * The role's permission keys are kept in grantedPermissionKeys, and the checkbox state for the
 * current form is kept in selectedActionKeys. Each save sends one form's keys to the API and
 * rebuilds both sets from the response. Create, update and delete reload the list through
 * LoadAsync, which tries to keep the current selection.
 */
using Microsoft.AspNetCore.Components;

namespace BelbeTro.Web.Client.Pages;

public partial class SecurityRoleManagement
{
    [Inject]
    private BelbeTroApiClient ApiClient { get; set; } = null!;

    private string editRoleName = string.Empty;
    private string editRoleDescription = string.Empty;
    private string roleSearch = string.Empty;
    private string formSearch = string.Empty;
    private string selectedComponentId = string.Empty;
    private string selectedModuleId = string.Empty;
    private string selectedFormId = string.Empty;
    /// <summary>
    /// Checkbox state for the form being edited. It is rebuilt from grantedPermissionKeys whenever
    /// the selected form or role changes, and it is compared case-insensitively like the granted
    /// set.
    /// </summary>
    private HashSet<string> selectedActionKeys = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Every permission key the selected role holds, across all forms. GrantedForms and the
    /// checkbox sync read from it.
    /// </summary>
    private HashSet<string> grantedPermissionKeys = new(StringComparer.OrdinalIgnoreCase);
    private IReadOnlyCollection<RoleDetailResponse> roles = Array.Empty<RoleDetailResponse>();
    private IReadOnlyList<RoleFormTreeComponent> formTree = Array.Empty<RoleFormTreeComponent>();
    /// <summary>
    /// Quick-search results, filled by OnFormSearchChanged and emptied once a hit is chosen in
    /// JumpToForm.
    /// </summary>
    private IReadOnlyList<RoleFormTreeForm> SearchHits = Array.Empty<RoleFormTreeForm>();

    private bool IsReady => ApiClient.IsAuthenticated;

    /// <summary>
    /// When there is no session, null roles and permissions are passed through to the access check.
    /// </summary>
    private bool HasAccess => RoleAccessMatrix.CanAccessRoute(
        "/security/role-management",
        ApiClient.Session?.Roles,
        ApiClient.Session?.Permissions);

    private RoleDetailResponse? SelectedRole => roles.FirstOrDefault(r => r.RoleId == selectedRoleId);

    /// <summary>
    /// The list is filtered by name or description, then sorted by display name rather than by raw
    /// role key.
    /// </summary>
    private IEnumerable<RoleDetailResponse> FilteredRoles =>
        roles.Where(role => RoleDisplayNames.MatchesSearch(role.RoleName, role.Description, roleSearch))
            .OrderBy(role => RoleDisplayNames.DisplayName(role.RoleName), StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// An empty or unknown selectedComponentId gives an empty list, so FormsForModule and
    /// SelectedForm also come out empty and SelectedForm is null.
    /// </summary>
    private IReadOnlyList<RoleFormTreeModule> ModulesForComponent =>
        formTree.FirstOrDefault(c => c.Id.Equals(selectedComponentId, StringComparison.OrdinalIgnoreCase))?.Modules
        ?? Array.Empty<RoleFormTreeModule>();

    private IReadOnlyList<RoleFormTreeForm> FormsForModule =>
        ModulesForComponent.FirstOrDefault(m => m.Id.Equals(selectedModuleId, StringComparison.OrdinalIgnoreCase))?.Forms
        ?? Array.Empty<RoleFormTreeForm>();

    private RoleFormTreeForm? SelectedForm =>
        FormsForModule.FirstOrDefault(f => f.Id.Equals(selectedFormId, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Flattens the tree into one row for each form where the role holds at least one action. For
    /// example, if a form has actions View (key a) and Edit (key b) and only a is granted, the
    /// row's AccessNames is "View". A form with no granted action is dropped. Rows are sorted by
    /// component, then module, then form name.
    /// </summary>
    private IReadOnlyList<GrantedFormRow> GrantedForms =>
        (from component in formTree
         from module in component.Modules
         from form in module.Forms
         let accessNames = form.Actions
             .Where(action => grantedPermissionKeys.Contains(action.PermissionKey))
             .Select(action => action.ActionLabel)
             .Distinct(StringComparer.OrdinalIgnoreCase)
             .ToArray()
         where accessNames.Length > 0
         select new GrantedFormRow(
             FormId: form.Id,
             ComponentId: component.Id,
             ModuleId: module.Id,
             ComponentName: component.Name,
             ModuleName: module.Name,
             FormName: form.Name,
             AccessNames: string.Join(", ", accessNames)))
        .OrderBy(row => row.ComponentName, StringComparer.OrdinalIgnoreCase)
        .ThenBy(row => row.ModuleName, StringComparer.OrdinalIgnoreCase)
        .ThenBy(row => row.FormName, StringComparer.OrdinalIgnoreCase)
        .ToArray();

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The initialized flag limits setup to a single run, even if firstRender is seen again.
        if (!firstRender || initialized)
        {
            return;
        }

        initialized = true;
        await ApiClient.InitializeAsync();
        // Without access the page re-renders to show that state and makes no role API calls.
        if (!HasAccess)
        {
            StateHasChanged();
            return;
        }

        isLoading = true;
        StateHasChanged();
        await LoadAsync();
        isLoading = false;
        StateHasChanged();
    }

    /// <summary>
    /// preferRoleId lets a caller choose which role to reselect after the reload. When it is
    /// omitted, the current selection is kept if that role still exists.
    /// </summary>
    private async Task LoadAsync(long? preferRoleId = null)
    {
        try
        {
            // Both requests start before either is awaited, so they run concurrently. If either
            // one faults, WhenAll throws and the catch block reports the error.
            var rolesTask = ApiClient.GetSecurityRolesAsync();
            var menuTask = ApiClient.GetSidebarMenuAsync();

            await Task.WhenAll(rolesTask, menuTask);

            var roleList = await rolesTask;
            roles = roleList
                .OrderBy(role => role.RoleName, StringComparer.OrdinalIgnoreCase)
                .ToArray();

            var menu = await menuTask;
            // A null menu produces a tree built from an empty list, so the form pickers and
            // GrantedForms show nothing.
            formTree = FormPermissionCatalog.BuildTree(menu ?? Array.Empty<SidebarMenuEntry>());

            // An empty list is treated as a load failure and nothing is selected. This guard also
            // keeps the roles.First() fallback below from throwing.
            if (roles.Count == 0)
            {
                SetStatus("Roles could not be loaded. Sign out and sign in again, then reopen Role Management.", isError: true);
                return;
            }

            // Example: with no preferRoleId and selectedRoleId 7, keepId is 7. If role 7 is gone,
            // the code falls through to the default pick. With selectedRoleId 0, keepId is null.
            var keepId = preferRoleId
                         ?? (selectedRoleId > 0 ? selectedRoleId : null);
            if (keepId is > 0 && roles.Any(role => role.RoleId == keepId.Value))
            {
                await SelectRoleAsync(keepId.Value);
                SetStatus($"Showing {roles.Count} role(s). Review granted forms on the right — change only if needed.", isError: false);
                return;
            }

            // Fallback order is a role named Admin, then one named Teacher (both
            // case-insensitive), then the first role alphabetically.
            var pick = roles.FirstOrDefault(role => role.RoleName.Equals("Admin", StringComparison.OrdinalIgnoreCase))
                       ?? roles.FirstOrDefault(role => role.RoleName.Equals("Teacher", StringComparison.OrdinalIgnoreCase))
                       ?? roles.First();

            await SelectRoleAsync(pick.RoleId);
            SetStatus($"Showing {roles.Count} role(s). Review granted forms on the right — change only if needed.", isError: false);
        }
        catch (Exception ex)
        {
            SetStatus($"Role Management failed to load: {ex.Message}", isError: true);
        }
    }

    /// <summary>
    /// Reloads only the role list, without touching the form tree, the granted keys or the status.
    /// It is used after permission saves so that list data such as counts is refreshed.
    /// </summary>
    private async Task RefreshRoleListKeepSelectionAsync()
    {
        var keepId = selectedRoleId;
        var roleList = await ApiClient.GetSecurityRolesAsync();
        roles = roleList
            .OrderBy(role => role.RoleName, StringComparer.OrdinalIgnoreCase)
            .ToArray();
        if (keepId > 0 && roles.Any(role => role.RoleId == keepId))
        {
            selectedRoleId = keepId;
        }
    }

    /// <summary>
    /// A null editingRoleId marks the editor as being in create mode for SaveRoleAsync.
    /// </summary>
    private void BeginCreateRole()
    {
        editorOpen = true;
        editingRoleId = null;
        editingIsSystemRole = false;
        editRoleName = string.Empty;
        editRoleDescription = string.Empty;
    }

    private async Task BeginEditRoleAsync(RoleDetailResponse role)
    {
        editorOpen = true;
        editingRoleId = role.RoleId;
        editingIsSystemRole = role.IsSystemRole;
        editRoleName = role.RoleName;
        // A blank description is pre-filled with the summary text for the role name, so saving
        // without edits stores that summary.
        editRoleDescription = string.IsNullOrWhiteSpace(role.Description)
            ? RoleDisplayNames.Summary(role.RoleName)
            : role.Description;
        // Selection changes only when needed, so editing the role that is already selected does
        // not refetch its permissions.
        if (selectedRoleId != role.RoleId)
        {
            await SelectRoleAsync(role.RoleId);
        }
    }

    private void CancelEditor()
    {
        editorOpen = false;
        editingRoleId = null;
        editRoleName = string.Empty;
        editRoleDescription = string.Empty;
    }

    private async Task SaveRoleAsync()
    {
        if (string.IsNullOrWhiteSpace(editRoleName))
        {
            SetStatus("Role name is required.", isError: true);
            return;
        }

        isSaving = true;
        // Create branch: new roles are always sent with IsSystemRole false.
        if (editingRoleId is null)
        {
            var request = new CreateRoleRequest(
                editRoleName.Trim(),
                Clean(editRoleDescription),
                IsSystemRole: false);
            var ok = await ApiClient.CreateSecurityRoleAsync(request);
            isSaving = false;
            if (!ok)
            {
                SetStatus("Role creation failed. Verify the name is unique.", isError: true);
                return;
            }

            // The lookup by trimmed name must run before CancelEditor, because CancelEditor clears
            // editRoleName. LoadAsync has already selected some role, so the new role is selected
            // again explicitly afterwards.
            await LoadAsync();
            var created = roles.FirstOrDefault(role =>
                role.RoleName.Equals(editRoleName.Trim(), StringComparison.OrdinalIgnoreCase));
            CancelEditor();
            if (created is not null)
            {
                await SelectRoleAsync(created.RoleId);
            }

            // This message replaces the status set by LoadAsync and the one cleared by
            // SelectRoleAsync.
            SetStatus("Role created. Assign form permissions on the right.", isError: false);
            return;
        }

        var updateRequest = new UpdateRoleRequest(
            editRoleName.Trim(),
            Clean(editRoleDescription));
        var (updateOk, updateError, updatedRole) = await ApiClient.UpdateSecurityRoleAsync(editingRoleId.Value, updateRequest);
        isSaving = false;
        if (!updateOk)
        {
            SetStatus(updateError ?? "Role update failed.", isError: true);
            return;
        }

        // editingRoleId is passed before CancelEditor nulls it, so the edited role stays selected
        // after the reload.
        await LoadAsync(editingRoleId);
        CancelEditor();

        SetStatus("Role updated.", isError: false);
    }

    private async Task ConfirmDeleteRoleAsync(RoleDetailResponse role)
    {
        // System roles and roles that still have users are refused on the client before any delete
        // request is sent.
        if (role.IsSystemRole)
        {
            SetStatus(
                $"“{RoleDisplayNames.DisplayName(role.RoleName)}” is a system role (key {role.RoleName}) and cannot be deleted. Create a custom role if you need a different name.",
                isError: true);
            return;
        }

        if (role.UserCount > 0)
        {
            SetStatus("Remove user assignments before deleting this role.", isError: true);
            return;
        }

        isSaving = true;
        var (ok, error) = await ApiClient.DeleteSecurityRoleAsync(role.RoleId);
        isSaving = false;
        if (!ok)
        {
            SetStatus(error ?? "Role delete failed.", isError: true);
            return;
        }

        // Clearing selectedRoleId to 0 makes LoadAsync use its default pick instead of trying to
        // keep the deleted role.
        if (selectedRoleId == role.RoleId)
        {
            selectedRoleId = 0;
            grantedPermissionKeys.Clear();
            selectedActionKeys.Clear();
        }

        await LoadAsync();
        SetStatus($"Deleted role {role.RoleName}.", isError: false);
    }

    /// <summary>
    /// Selects the role and replaces grantedPermissionKeys with its keys from the API. It then
    /// rebuilds the checkboxes for the current form and clears the status, so callers set their own
    /// message afterwards.
    /// </summary>
    private async Task SelectRoleAsync(long roleId)
    {
        selectedRoleId = roleId;
        selectedActionKeys.Clear();

        var permissions = await ApiClient.GetSecurityRolePermissionsAsync(roleId);
        grantedPermissionKeys = permissions
            .Select(item => item.PermissionKey)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        SyncSelectedActionsFromGranted();
        SetStatus(null);
    }

    /// <summary>
    /// Changing the component invalidates the module and form choices under it. The checkboxes are
    /// emptied because SelectedForm is now null.
    /// </summary>
    private void OnComponentChanged()
    {
        selectedModuleId = string.Empty;
        selectedFormId = string.Empty;
        selectedActionKeys.Clear();
    }

    private void OnModuleChanged()
    {
        selectedFormId = string.Empty;
        selectedActionKeys.Clear();
    }

    private void OnFormChanged()
    {
        SyncSelectedActionsFromGranted();
    }

    /// <summary>
    /// Recomputes the hits on each change of formSearch.
    /// </summary>
    private void OnFormSearchChanged()
    {
        SearchHits = FormPermissionCatalog.SearchForms(formTree, formSearch);
    }

    private void JumpToForm(GrantedFormRow row)
    {
        selectedComponentId = row.ComponentId;
        selectedModuleId = row.ModuleId;
        selectedFormId = row.FormId;
        SyncSelectedActionsFromGranted();
    }

    /// <summary>
    /// Finds the component and module that contain the chosen form, matching the form id
    /// case-insensitively, and moves the pickers there. The first match wins. If the form is in no
    /// module, nothing changes and the search stays open.
    /// </summary>
    private void JumpToForm(RoleFormTreeForm form)
    {
        foreach (var component in formTree)
        {
            foreach (var module in component.Modules)
            {
                if (module.Forms.Any(item => item.Id.Equals(form.Id, StringComparison.OrdinalIgnoreCase)))
                {
                    selectedComponentId = component.Id;
                    selectedModuleId = module.Id;
                    selectedFormId = form.Id;
                    SyncSelectedActionsFromGranted();
                    formSearch = string.Empty;
                    SearchHits = Array.Empty<RoleFormTreeForm>();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Sets the checkboxes to the form's actions that are already granted. For example, a form with
    /// keys a and b and a granted set of {b, x} checks only b.
    /// </summary>
    private void SyncSelectedActionsFromGranted()
    {
        selectedActionKeys.Clear();
        var form = SelectedForm;
        if (form is null || form.Actions.Count == 0)
        {
            return;
        }

        foreach (var action in form.Actions.Where(action => grantedPermissionKeys.Contains(action.PermissionKey)))
        {
            selectedActionKeys.Add(action.PermissionKey);
        }
    }

    /// <summary>
    /// Checks every action on the selected form, then saves. With no form selected the set is left
    /// empty and SaveFormPermissionsAsync reports the missing selection.
    /// </summary>
    private async Task GrantAllFormActionsAsync()
    {
        selectedActionKeys.Clear();
        foreach (var action in SelectedForm?.Actions ?? Array.Empty<FormPermissionAction>())
        {
            selectedActionKeys.Add(action.PermissionKey);
        }

        await SaveFormPermissionsAsync();
    }

    private async Task GrantAllModuleFormsAsync()
    {
        if (selectedRoleId <= 0)
        {
            SetStatus("Select a role first.", isError: true);
            return;
        }

        var module = ModulesForComponent.FirstOrDefault(item =>
            item.Id.Equals(selectedModuleId, StringComparison.OrdinalIgnoreCase));
        if (module is null)
        {
            SetStatus("Select a module first.", isError: true);
            return;
        }

        // Forms without actions have nothing to grant and are skipped.
        var forms = module.Forms.Where(form => form.Actions.Count > 0).ToArray();
        if (forms.Length == 0)
        {
            SetStatus("No securable forms in this module.", isError: true);
            return;
        }

        isSaving = true;
        // The role id is captured once, so every request in the loop targets the same role.
        var roleId = selectedRoleId;
        IReadOnlyCollection<RolePermissionItemResponse> lastSet = Array.Empty<RolePermissionItemResponse>();
        var grantedForms = 0;

        foreach (var form in forms)
        {
            var keys = form.Actions.Select(action => action.PermissionKey)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
            // Each form's own keys are sent as both arguments of the request. One request is sent
            // per form, in order.
            var request = new SetRoleFormPermissionsRequest(keys, keys);
            var (ok, error, saved) = await ApiClient.SetSecurityRoleFormPermissionsAsync(roleId, request);
            // On a failure the loop stops. Requests that already succeeded for earlier forms are
            // not undone, and the granted set is not refreshed.
            if (!ok)
            {
                isSaving = false;
                SetStatus(error ?? $"Could not grant permissions for {form.Name}.", isError: true);
                return;
            }

            lastSet = saved;
            grantedForms++;
        }

        // The granted set is rebuilt from the response to the final request only.
        grantedPermissionKeys = lastSet.Select(item => item.PermissionKey)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        await RefreshRoleListKeepSelectionAsync();
        SyncSelectedActionsFromGranted();
        isSaving = false;
        SetStatus(
            $"Granted all actions on {grantedForms} form(s) in {module.Name}. Affected users must sign in again.",
            isError: false);
    }

    private void ToggleAction(string permissionKey, ChangeEventArgs args)
    {
        // Only a boxed true checks the action. Any other value, including null, unchecks it.
        if (args.Value is true)
        {
            selectedActionKeys.Add(permissionKey);
        }
        else
        {
            selectedActionKeys.Remove(permissionKey);
        }
    }

    /// <summary>
    /// Sends the checked keys together with the full key list of the selected form, then replaces
    /// the granted set with the keys returned by the API and re-syncs the checkboxes from it.
    /// </summary>
    private async Task SaveFormPermissionsAsync()
    {
        var form = SelectedForm;
        if (selectedRoleId <= 0 || form is null)
        {
            SetStatus("Select a role and form first.", isError: true);
            return;
        }

        var allowedKeys = form.Actions.Select(action => action.PermissionKey)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
        if (allowedKeys.Length == 0)
        {
            SetStatus("No securable actions defined for this form.", isError: true);
            return;
        }

        isSaving = true;
        var request = new SetRoleFormPermissionsRequest(
            selectedActionKeys.ToArray(),
            allowedKeys);
        var (ok, error, saved) = await ApiClient.SetSecurityRoleFormPermissionsAsync(selectedRoleId, request);
        if (!ok)
        {
            isSaving = false;
            SetStatus(error ?? "Form permissions could not be saved.", isError: true);
            return;
        }

        grantedPermissionKeys = saved.Select(item => item.PermissionKey).ToHashSet(StringComparer.OrdinalIgnoreCase);
        await RefreshRoleListKeepSelectionAsync();
        SyncSelectedActionsFromGranted();
        isSaving = false;
        SetStatus("Form permissions saved. Affected users must sign in again to pick up changes.", isError: false);
    }

    private void SetStatus(string? message, bool isError = false)
    {
        status = message;
        statusIsError = isError;
    }

    /// <summary>
    /// Example: "  Ops team " becomes "Ops team", while an empty or whitespace-only string becomes
    /// null.
    /// </summary>
    private static string? Clean(string? text) =>
        string.IsNullOrWhiteSpace(text) ? null : text.Trim();

    private sealed record GrantedFormRow(
        string FormId,
        string ComponentId,
        string ModuleId,
        string ComponentName,
        string ModuleName,
        string FormName,
        string AccessNames)
    {
        /// <summary>
        /// Example: "Sales.Orders.Invoice (View, Edit)".
        /// </summary>
        public string DisplayPath => $"{ComponentName}.{ModuleName}.{FormName} ({AccessNames})";
    }
}
