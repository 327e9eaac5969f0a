#pragma warning disable 1591

namespace BelbeTro.Web.Client.Pages
{
    #line default
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Net;
    using global::System.Net.Http;
    using global::System.Net.Http.Json;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Components;
    using global::Microsoft.AspNetCore.Components.Web;
    using Microsoft.AspNetCore.Components.Routing;
#nullable restore
#line 1 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\_Imports.razor"
using System.Net.Http;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\_Imports.razor"
using System.Net.Http.Json;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\_Imports.razor"
using Microsoft.AspNetCore.Components.Forms;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\_Imports.razor"
using Microsoft.AspNetCore.Components.Routing;

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\_Imports.razor"
using Microsoft.AspNetCore.Components.Web;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\_Imports.razor"
using Microsoft.AspNetCore.Components.Web.Virtualization;

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\_Imports.razor"
using Microsoft.AspNetCore.Components.WebAssembly.Http;

#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\_Imports.razor"
using Microsoft.JSInterop;

#line default
#line hidden
#nullable disable
#nullable restore
#line 9 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\_Imports.razor"
using BelbeTro.Web.Client;

#line default
#line hidden
#nullable disable
#nullable restore
#line 10 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\_Imports.razor"
using BelbeTro.Web.Client.Layout;

#line default
#line hidden
#nullable disable
#nullable restore
#line 11 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\_Imports.razor"
using BelbeTro.Web.Client.Pages;

#line default
#line hidden
#nullable disable
#nullable restore
#line 12 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\_Imports.razor"
using BelbeTro.Web.Client.Components;

#line default
#line hidden
#nullable disable
#nullable restore
#line 13 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 14 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\_Imports.razor"

#line default
#line hidden
#nullable disable
#nullable restore
#line 15 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\_Imports.razor"
using Microsoft.Extensions.Configuration;

#line default
#line hidden
#nullable disable
    [Microsoft.AspNetCore.Components.RouteAttribute("/security/identity-setup")]
    public partial class SecurityIdentitySetup : Microsoft.AspNetCore.Components.ComponentBase
    {
#pragma warning disable 1998
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(2, "User Setup");
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(3, "\n\n");
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "identity-shell");
            __builder.AddAttribute(6, "b-8pagkrf1n5");
            __builder.OpenElement(7, "header");
            __builder.AddAttribute(8, "class", "panel page-head");
            __builder.AddAttribute(9, "b-8pagkrf1n5");
            __builder.AddMarkupContent(10, "<div b-8pagkrf1n5><div class=\"eyebrow\" b-8pagkrf1n5>Settings / Access Management</div>\n            <h1 b-8pagkrf1n5>User Setup</h1>\n            <p b-8pagkrf1n5>Create users and assign them to roles. Manage role permissions on Role Management.</p></div>\n        ");
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(11);
            __builder.AddComponentParameter(12, "class", "role-mgmt-link");
            __builder.AddComponentParameter(13, "href", "/security/role-management");
            __builder.AddAttribute(14, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddMarkupContent(15, "<i class=\"bi bi-shield-lock\" b-8pagkrf1n5></i> Role Management");
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(16, "\n    ");
            __builder.OpenComponent<FinanceModuleTabs>(17);
            __builder.CloseComponent();
#nullable restore
#line 40 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\Pages\SecurityIdentitySetup.razor"
     if (!IsReady)
    {

#line default
#line hidden
#nullable disable
            __builder.AddMarkupContent(18, "<section class=\"panel\" b-8pagkrf1n5><p b-8pagkrf1n5>Sign in to manage users.</p></section>");
#nullable restore
#line 43 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\Pages\SecurityIdentitySetup.razor"
    }
    else if (!HasAccess)
    {

#line default
#line hidden
#nullable disable
            __builder.AddMarkupContent(19, "<section class=\"panel\" b-8pagkrf1n5><p b-8pagkrf1n5>Access required for User Setup.</p></section>");
#nullable restore
#line 46 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\Pages\SecurityIdentitySetup.razor"
    }
    else
    {

#line default
#line hidden
#nullable disable
            __builder.OpenElement(20, "div");
            __builder.AddAttribute(21, "class", "workspace");
            __builder.AddAttribute(22, "b-8pagkrf1n5");
            __builder.OpenElement(23, "section");
            __builder.AddAttribute(24, "class", "panel create-panel");
            __builder.AddAttribute(25, "b-8pagkrf1n5");
            __builder.AddMarkupContent(26, "<h3 b-8pagkrf1n5>Create User</h3>\n                ");
            __builder.OpenElement(27, "label");
            __builder.AddAttribute(28, "b-8pagkrf1n5");
            __builder.AddMarkupContent(29, "Username\n                    ");
            __builder.OpenElement(30, "input");
            __builder.AddAttribute(31, "class", "input");
            __builder.AddAttribute(32, "maxlength", "120");
            __builder.AddAttribute(33, "placeholder", "e.g. sam.admin");
            __builder.AddAttribute(34, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
#nullable restore
#line 50 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\Pages\SecurityIdentitySetup.razor"
                                               userName

#line default
#line hidden
#nullable disable
            ));
            __builder.AddAttribute(35, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => userName = __value, userName));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(36, "b-8pagkrf1n5");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(37, "\n                ");
            __builder.OpenElement(38, "label");
            __builder.AddAttribute(39, "b-8pagkrf1n5");
            __builder.AddMarkupContent(40, "Password\n                    ");
            __builder.OpenElement(41, "input");
            __builder.AddAttribute(42, "class", "input");
            __builder.AddAttribute(43, "type", "password");
            __builder.AddAttribute(44, "maxlength", "120");
            __builder.AddAttribute(45, "placeholder", "Create a temporary password");
            __builder.AddAttribute(46, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
#nullable restore
#line 54 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\Pages\SecurityIdentitySetup.razor"
                                                       userPassword

#line default
#line hidden
#nullable disable
            ));
            __builder.AddAttribute(47, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => userPassword = __value, userPassword));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(48, "b-8pagkrf1n5");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(49, "\n                ");
            __builder.OpenElement(50, "label");
            __builder.AddAttribute(51, "class", "inline-check");
            __builder.AddAttribute(52, "b-8pagkrf1n5");
            __builder.OpenElement(53, "input");
            __builder.AddAttribute(54, "type", "checkbox");
            __builder.AddAttribute(55, "checked", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
#nullable restore
#line 58 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\Pages\SecurityIdentitySetup.razor"
                                                                      userMustChangePassword

#line default
#line hidden
#nullable disable
            ));
            __builder.AddAttribute(56, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => userMustChangePassword = __value, userMustChangePassword));
            __builder.SetUpdatesAttributeName("checked");
            __builder.AddAttribute(57, "b-8pagkrf1n5");
            __builder.CloseElement();
            __builder.AddMarkupContent(58, "<span b-8pagkrf1n5>Must change password on next login</span>");
            __builder.CloseElement();
            __builder.AddMarkupContent(59, "\n                ");
            __builder.OpenElement(60, "label");
            __builder.AddAttribute(61, "class", "inline-check");
            __builder.AddAttribute(62, "b-8pagkrf1n5");
            __builder.OpenElement(63, "input");
            __builder.AddAttribute(64, "type", "checkbox");
            __builder.AddAttribute(65, "checked", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
#nullable restore
#line 62 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\Pages\SecurityIdentitySetup.razor"
                                                              userIsActive

#line default
#line hidden
#nullable disable
            ));
            __builder.AddAttribute(66, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => userIsActive = __value, userIsActive));
            __builder.SetUpdatesAttributeName("checked");
            __builder.AddAttribute(67, "b-8pagkrf1n5");
            __builder.CloseElement();
            __builder.AddMarkupContent(68, "<span b-8pagkrf1n5>User is active</span>");
            __builder.CloseElement();
            __builder.AddMarkupContent(69, "\n                ");
            __builder.OpenElement(70, "button");
            __builder.AddAttribute(71, "class", "primary");
            __builder.AddAttribute(72, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 64 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\Pages\SecurityIdentitySetup.razor"
                                                                    CreateUserAsync

#line default
#line hidden
#nullable disable
            ));
            __builder.AddAttribute(73, "disabled", 
#nullable restore
#line 64 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\Pages\SecurityIdentitySetup.razor"
                                                                               isSaving

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(74, "b-8pagkrf1n5");
            __builder.AddMarkupContent(75, "<i class=\"bi bi-person-plus\" b-8pagkrf1n5></i> Create User");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(76, "\n\n            ");
            __builder.OpenElement(77, "section");
            __builder.AddAttribute(78, "class", "panel assign-panel");
            __builder.AddAttribute(79, "b-8pagkrf1n5");
            __builder.AddMarkupContent(80, "<h3 b-8pagkrf1n5>Assign Role to User</h3>\n                ");
            __builder.OpenElement(81, "label");
            __builder.AddAttribute(82, "b-8pagkrf1n5");
            __builder.AddMarkupContent(83, "User\n                    ");
            __builder.OpenElement(84, "select");
            __builder.AddAttribute(85, "class", "input");
            __builder.AddAttribute(86, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
#nullable restore
#line 68 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\Pages\SecurityIdentitySetup.razor"
                                                    selectedUserId

#line default
#line hidden
#nullable disable
            ));
            __builder.AddAttribute(87, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => selectedUserId = __value, selectedUserId));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(88, "b-8pagkrf1n5");
            __builder.OpenElement(89, "option");
            __builder.AddAttribute(90, "value", "0");
            __builder.AddAttribute(91, "b-8pagkrf1n5");
            __builder.AddContent(92, "Select user");
            __builder.CloseElement();
#nullable restore
#line 70 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\Pages\SecurityIdentitySetup.razor"
             foreach (var user in users)
            {

#line default
#line hidden
#nullable disable
            __builder.OpenElement(93, "option");
            __builder.AddAttribute(94, "value", 
#nullable restore
#line 72 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\Pages\SecurityIdentitySetup.razor"
                          user.Id

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(95, "b-8pagkrf1n5");
#nullable restore
#line 72 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\Pages\SecurityIdentitySetup.razor"
                                   __builder.AddContent(96, user.Name);

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
#nullable restore
#line 73 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\Pages\SecurityIdentitySetup.razor"
            }

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(97, "\n                ");
            __builder.OpenElement(98, "label");
            __builder.AddAttribute(99, "b-8pagkrf1n5");
            __builder.AddMarkupContent(100, "Role\n                    ");
            __builder.OpenElement(101, "select");
            __builder.AddAttribute(102, "class", "input");
            __builder.AddAttribute(103, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
#nullable restore
#line 77 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\Pages\SecurityIdentitySetup.razor"
                                                    selectedRoleId

#line default
#line hidden
#nullable disable
            ));
            __builder.AddAttribute(104, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => selectedRoleId = __value, selectedRoleId));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(105, "b-8pagkrf1n5");
            __builder.OpenElement(106, "option");
            __builder.AddAttribute(107, "value", "0");
            __builder.AddAttribute(108, "b-8pagkrf1n5");
            __builder.AddContent(109, "Select role");
            __builder.CloseElement();
#nullable restore
#line 79 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\Pages\SecurityIdentitySetup.razor"
             foreach (var role in roles)
            {

#line default
#line hidden
#nullable disable
            __builder.OpenElement(110, "option");
            __builder.AddAttribute(111, "value", 
#nullable restore
#line 81 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\Pages\SecurityIdentitySetup.razor"
                          role.Id

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(112, "b-8pagkrf1n5");
#nullable restore
#line 81 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\Pages\SecurityIdentitySetup.razor"
                                   __builder.AddContent(113, role.Name);

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
#nullable restore
#line 82 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\Pages\SecurityIdentitySetup.razor"
            }

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(114, "\n                ");
            __builder.OpenElement(115, "button");
            __builder.AddAttribute(116, "class", "primary");
            __builder.AddAttribute(117, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 85 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\Pages\SecurityIdentitySetup.razor"
                                                                    AssignRoleAsync

#line default
#line hidden
#nullable disable
            ));
            __builder.AddAttribute(118, "disabled", 
#nullable restore
#line 85 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\Pages\SecurityIdentitySetup.razor"
                                                                               isSaving

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(119, "b-8pagkrf1n5");
            __builder.AddMarkupContent(120, "<i class=\"bi bi-person-check\" b-8pagkrf1n5></i> Assign Role");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
#nullable restore
#line 89 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\Pages\SecurityIdentitySetup.razor"
        if (!string.IsNullOrWhiteSpace(status))
        {

#line default
#line hidden
#nullable disable
            __builder.OpenElement(121, "section");
            __builder.AddAttribute(122, "class", "panel status-panel");
            __builder.AddAttribute(123, "b-8pagkrf1n5");
            __builder.OpenElement(124, "span");
            __builder.AddAttribute(125, "class", 
#nullable restore
#line 91 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\Pages\SecurityIdentitySetup.razor"
                         statusIsError ? "status error" : "status success"

#line default
#line hidden
#nullable disable
            );
            __builder.AddAttribute(126, "b-8pagkrf1n5");
#nullable restore
#line 91 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\Pages\SecurityIdentitySetup.razor"
                                                                               __builder.AddContent(127, status);

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
            __builder.CloseElement();
#nullable restore
#line 92 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\Pages\SecurityIdentitySetup.razor"
        }
    }

#line default
#line hidden
#nullable disable
            __builder.CloseElement();
        }
        #pragma warning restore 1998
#nullable restore
#line 96 "C:\Users\developer\api\belbetro\BelbeTro.Web\BelbeTro.Web.Client\Pages\SecurityIdentitySetup.razor"
      
    private bool IsReady => ApiClient.IsAuthenticated;

    private bool HasAccess =>
        RoleAccessMatrix.CanAccessRoute(
            "/security/identity-setup",
            ApiClient.Session?.Roles,
            ApiClient.Session?.Permissions);

    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;

    private bool initialized;
    private bool isSaving;

    private string userName = string.Empty;
    private string userPassword = string.Empty;
    private bool userMustChangePassword = true;
    private bool userIsActive = true;

    private IReadOnlyCollection<IdentityOptionResponse> users = Array.Empty<IdentityOptionResponse>();
    private IReadOnlyCollection<IdentityOptionResponse> roles = Array.Empty<IdentityOptionResponse>();

    private long selectedUserId;
    private long selectedRoleId;

    private string? status;
    private bool statusIsError;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender || initialized)
        {
            return;
        }

        initialized = true;

        await ApiClient.InitializeAsync();

        if (HasAccess)
        {
            await LoadLookupsAsync();
        }

        StateHasChanged();
    }

    private async Task LoadLookupsAsync()
    {
        var usersTask = ApiClient.GetSecurityUserOptionsAsync();
        var rolesTask = ApiClient.GetSecurityRoleOptionsAsync();

        await Task.WhenAll(usersTask, rolesTask);

        users = (await usersTask)
            .OrderBy(item => item.Name, StringComparer.OrdinalIgnoreCase)
            .ToArray();

        roles = (await rolesTask)
            .OrderBy(item => item.Name, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    private async Task CreateUserAsync()
    {
        if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(userPassword))
        {
            SetStatus("Username and password are required.", true);
            return;
        }

        isSaving = true;

        var success = await ApiClient.CreateSecurityUserAsync(new CreateUserRequest(
            userName.Trim(),
            userPassword.Trim(),
            null,
            userMustChangePassword,
            userIsActive));

        isSaving = false;

        if (!success)
        {
            SetStatus("User creation failed. Verify uniqueness and policy requirements.", true);
            return;
        }

        userName = string.Empty;
        userPassword = string.Empty;
        userMustChangePassword = true;
        userIsActive = true;

        await LoadLookupsAsync();
        SetStatus("User created successfully. Assign a role from the panel below.", false);
    }

    private async Task AssignRoleAsync()
    {
        if (selectedUserId <= 0 || selectedRoleId <= 0)
        {
            SetStatus("Select both user and role.", true);
            return;
        }

        isSaving = true;

        var success = await ApiClient.AssignSecurityUserRoleAsync(new AssignUserRoleRequest(selectedUserId, selectedRoleId));
        isSaving = false;

        SetStatus(success ? "Role assigned successfully." : "Role assignment failed.", !success);
    }

    private void SetStatus(string message, bool isError)
    {
        status = message;
        statusIsError = isError;
    }
    
#line default
#line hidden
#nullable disable
    }
}
#pragma warning restore 1591
