/*
 * Renders a page, shown only to SuperAdmin, where a customer is paired with a sale package and
 * existing pairings are listed and removed. No data is fetched until the first render completes.
 * At that point OnAfterRenderAsync initialises the API client, checks sign-in and role, loads the
 * workspace and clears the loading flag. AssignAsync and RemoveAssignmentAsync each set busy
 * around one API call, record the outcome through Show and then reload the whole workspace.
 * BuildRenderTree reads these shared fields on every render to decide which state message or
 * panels to draw.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using System.ComponentModel.DataAnnotations;


namespace BelbeTro.Web.Client.Pages
{
    /// <summary>
    /// Page component whose whole state lives in the private fields below and is redrawn from them
    /// on each render.
    /// </summary>
    [Route("/settings/sale-packages/assignments")]
    public class PackageAssignment : ComponentBase
    {
        /// <summary>
        /// Supplies the session, the authentication flag and every workspace call; default! only
        /// silences the nullable warning, because injection assigns it before any lifecycle method
        /// runs.
        /// </summary>
        [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;

        /// <summary>
        /// Stays null before the first load and whenever GetAssignmentWorkspaceAsync returns null;
        /// the loading flag tells these two cases apart in the render.
        /// </summary>
        private AssignmentWorkspaceResponse? workspace;
        /// <summary>
        /// Starts true so the first render shows the loading text. OnAfterRenderAsync clears it
        /// even when the user is not signed in or lacks access.
        /// </summary>
        private bool loading = true;
        /// <summary>
        /// While true, the assign button and every remove button are disabled, so a second call
        /// cannot start before the first returns.
        /// </summary>
        private bool busy;
        private bool succeeded;
        /// <summary>
        /// Drawn only when not blank. It persists across refreshes until the next assign or remove
        /// replaces it.
        /// </summary>
        private string? message;
        private string assignmentFilter = "";
        /// <summary>
        /// Zero means nothing is chosen and matches the value "0" of each select's placeholder
        /// option. Both ids are reset to zero after a successful assignment.
        /// </summary>
        private long selectedCustomerId;
        private long selectedPackageId;

        /// <summary>
        /// Checks run in a fixed order: signed in, then access, then loading, then a null
        /// workspace, and only then the full workspace. The integer passed with each call is a
        /// sequence number that the renderer diffs by. Numbers inside the loops repeat for every
        /// iteration, and each call site keeps the same number on every render.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(2, "Package Assignment");
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(3, "\n\n");
            __builder.OpenElement(4, "main");
            __builder.AddAttribute(5, "class", "license-page");
            __builder.AddMarkupContent(6, "<header class=\"license-head\"><div><span>Administration / Licensing</span><h1>Package Assignment</h1><p>Assign an existing package to an existing customer. A root activation user (admin@&lt;short school name&gt;) is created automatically for the customer.</p></div></header>");

            // Authentication is tested before HasAccess, so the role check is reached only once a
            // session is expected.
            if (!ApiClient.IsAuthenticated)
            {

                __builder.AddMarkupContent(7, "<section class=\"license-state\">Sign in to manage package assignments.</section>");
            }
            else if (!HasAccess)
            {

                __builder.AddMarkupContent(8, "<section class=\"license-state\">Package Assignment is restricted to SuperAdmin.</section>");
            }
            else if (loading)
            {

                __builder.AddMarkupContent(9, "<section class=\"license-state\">Loading customers and packages...</section>");
            }
            else if (workspace is null)
            {

                __builder.AddMarkupContent(10, "<section class=\"license-state error\">The assignment workspace could not be loaded. Apply the Sale Package Management database migration and retry.</section>");
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(message))
                {
                    __builder.OpenElement(11, "div");
                    // Yields "license-message success" or "license-message error", depending on
                    // the last call's outcome.
                    __builder.AddAttribute(12, "class", "license-message " + (   succeeded ? "success" : "error"));
                    __builder.AddAttribute(13, "role", "status");
                    __builder.AddContent(14, message);
                    __builder.CloseElement();
                }
                __builder.OpenElement(15, "section");
                __builder.AddAttribute(16, "class", "license-summary");
                __builder.OpenElement(17, "div");
                __builder.OpenElement(18, "strong");
                // These totals count the full workspace lists and ignore the assignment filter.
                __builder.AddContent(19, workspace.Customers.Count);
                __builder.CloseElement();
                __builder.AddMarkupContent(20, "<span>Customers</span>");
                __builder.CloseElement();
                __builder.AddMarkupContent(21, "\n            ");
                __builder.OpenElement(22, "div");
                __builder.OpenElement(23, "strong");
                __builder.AddContent(24, workspace.Packages.Count);
                __builder.CloseElement();
                __builder.AddMarkupContent(25, "<span>Packages</span>");
                __builder.CloseElement();
                __builder.AddMarkupContent(26, "\n            ");
                __builder.OpenElement(27, "div");
                __builder.OpenElement(28, "strong");
                __builder.AddContent(29, workspace.Assignments.Count);
                __builder.CloseElement();
                __builder.AddMarkupContent(30, "<span>Assignments</span>");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.OpenElement(31, "section");
                __builder.AddAttribute(32, "class", "license-workspace");
                __builder.OpenElement(33, "article");
                __builder.AddAttribute(34, "class", "license-panel");
                __builder.AddMarkupContent(35, "<header><div><span>Assign</span><h2>Assign package to customer</h2></div></header>\n                ");
                __builder.OpenElement(36, "div");
                __builder.AddAttribute(37, "class", "form-grid");
                __builder.OpenElement(38, "label");
                __builder.AddContent(39, "Customer");
                __builder.OpenElement(40, "select");
                // Two-way binding: the long is formatted into the value attribute, and the
                // onchange binder parses the chosen option back into selectedCustomerId.
                // SetUpdatesAttributeName marks "value" as changed by the browser, so the renderer
                // keeps it in step.
                __builder.AddAttribute(41, "value", global::Microsoft.AspNetCore.Components.BindConverter.FormatValue(selectedCustomerId));
                __builder.AddAttribute(42, "onchange", global::Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => selectedCustomerId = __value, selectedCustomerId, null));
                __builder.SetUpdatesAttributeName("value");
                __builder.OpenElement(43, "option");
                __builder.AddAttribute(44, "value", "0");
                __builder.AddContent(45, "Select customer");
                __builder.CloseElement();
                // Each option's value is the customer's id, so picking the option with value 42
                // sets selectedCustomerId to 42.
                foreach (var customer in workspace.Customers)
                {
                    __builder.OpenElement(46, "option");
                    __builder.AddAttribute(47, "value", customer.CustomerId);
                    __builder.AddContent(48, customer.SchoolName);
                    __builder.AddContent(49, " (");
                    __builder.AddContent(50, customer.CustomerCode);
                    __builder.AddContent(51, ")");
                    __builder.CloseElement();
                }

                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(52, "\n                    ");
                __builder.OpenElement(53, "label");
                __builder.AddContent(54, "Package");
                __builder.OpenElement(55, "select");
                __builder.AddAttribute(56, "value", global::Microsoft.AspNetCore.Components.BindConverter.FormatValue(selectedPackageId));
                __builder.AddAttribute(57, "onchange", global::Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => selectedPackageId = __value, selectedPackageId, null));
                __builder.SetUpdatesAttributeName("value");
                __builder.OpenElement(58, "option");
                __builder.AddAttribute(59, "value", "0");
                __builder.AddContent(60, "Select package");
                __builder.CloseElement();
                // Same pattern as the customer list; the chosen option's SalePackageId is written
                // to selectedPackageId.
                foreach (var package in workspace.Packages)
                {
                    __builder.OpenElement(61, "option");
                    __builder.AddAttribute(62, "value", package.SalePackageId);
                    __builder.AddContent(63, package.PackageName);
                    __builder.AddContent(64, " (");
                    __builder.AddContent(65, package.PackageCode);
                    __builder.AddContent(66, ")");
                    __builder.CloseElement();
                }

                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(67, "\n                ");
                __builder.OpenElement(68, "footer");
                __builder.AddMarkupContent(69, "<span></span>\n                    ");
                __builder.OpenElement(70, "button");
                __builder.AddAttribute(71, "type", "button");
                __builder.AddAttribute(72, "class", "primary");
                __builder.AddAttribute(73, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, AssignAsync));
                // Disabled while a call is running or either select still holds zero. For example,
                // customer 42 with package 0 keeps the button disabled until a package is picked.
                __builder.AddAttribute(74, "disabled", busy || selectedCustomerId <= 0 || selectedPackageId <= 0);
                __builder.AddMarkupContent(75, "<i class=\"bi bi-diagram-3\"></i> Assign package");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(76, "\n\n            ");
                __builder.OpenElement(77, "article");
                __builder.AddAttribute(78, "class", "license-panel");
                __builder.AddMarkupContent(79, "<header><div><span>Assignment register</span><h2>Existing assignments</h2></div></header>\n                ");
                __builder.OpenElement(80, "div");
                __builder.AddAttribute(81, "class", "customer-filter");
                __builder.OpenElement(82, "label");
                __builder.AddContent(83, "Filter assignments");
                __builder.OpenElement(84, "input");
                __builder.AddAttribute(85, "type", "search");
                __builder.AddAttribute(86, "placeholder", "Search customer or package");
                __builder.AddAttribute(87, "value", global::Microsoft.AspNetCore.Components.BindConverter.FormatValue(assignmentFilter));
                // Binds on oninput rather than onchange, so the filter and the list below update
                // on every keystroke.
                __builder.AddAttribute(88, "oninput", global::Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => assignmentFilter = __value, assignmentFilter, null));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(89, "\n                ");
                __builder.OpenElement(90, "div");
                __builder.AddAttribute(91, "class", "customer-list");
                // FilteredAssignments is evaluated afresh on each render from the current filter
                // text.
                foreach (var item in FilteredAssignments)
                {
                    __builder.OpenElement(92, "div");
                    __builder.AddAttribute(93, "class", "customer-row");
                    __builder.OpenElement(94, "div");
                    __builder.AddAttribute(95, "class", "meta");
                    __builder.OpenElement(96, "strong");
                    __builder.AddContent(97, item.SchoolName);
                    __builder.CloseElement();
                    __builder.AddContent(98, " → ");
                    __builder.OpenElement(99, "strong");
                    __builder.AddContent(100, item.PackageName);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(101, "\n                                ");
                    __builder.OpenElement(102, "small");
                    __builder.AddContent(103, "Root user: ");
                    __builder.OpenElement(104, "code");
                    __builder.AddContent(105, item.RootUsername);
                    __builder.CloseElement();
                    __builder.AddContent(106, " ");
                    // Reports whether the server has already created the root user for this
                    // assignment.
                    __builder.AddContent(107, item.RootUserProvisioned ? "(provisioned)" : "(pending)");
                    __builder.AddMarkupContent(108, " · Assigned ");
                    // Converts AssignedAt to the browser's local time and formats it as two-digit
                    // day, short month name, four-digit year and 24-hour time.
                    __builder.AddContent(109, item.AssignedAt.ToLocalTime().ToString("dd MMM yyyy HH:mm"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(110, "\n                            ");
                    __builder.OpenElement(111, "div");
                    __builder.AddAttribute(112, "class", "actions");
                    __builder.OpenElement(113, "button");
                    __builder.AddAttribute(114, "type", "button");
                    __builder.AddAttribute(115, "class", "danger");
                    // The lambda captures this iteration's item, so each row's button removes its
                    // own assignment id.
                    __builder.AddAttribute(116, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => RemoveAssignmentAsync(item.AssignmentId)));
                    __builder.AddAttribute(117, "disabled", busy);
                    __builder.AddContent(118, "Remove");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }

                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }

            __builder.CloseElement();
        }
/// <summary>
/// True only when RoleAccessMatrix.HasAnyRole finds SuperAdmin among the session roles; a missing
/// session passes null roles.
/// </summary>
bool HasAccess => RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, "SuperAdmin");
/// <summary>
/// A blank filter returns every assignment. Otherwise a row is kept when the school or package name
/// contains the text, ignoring case. For example, "gold" keeps a package named "Gold Plan". A null
/// workspace yields an empty sequence, so the loop still works.
/// </summary>
IEnumerable<PackageAssignmentResponse> FilteredAssignments =>
            workspace?.Assignments.Where(item => string.IsNullOrWhiteSpace(assignmentFilter) ||
                item.SchoolName.Contains(assignmentFilter, StringComparison.OrdinalIgnoreCase) ||
                item.PackageName.Contains(assignmentFilter, StringComparison.OrdinalIgnoreCase)) ?? [];

/// <summary>
/// Work runs only after the first render. StateHasChanged is needed at the end because finishing
/// this method does not cause a re-render by itself.
/// </summary>
protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!firstRender) return;
            await ApiClient.InitializeAsync();
            if (ApiClient.IsAuthenticated && HasAccess) await LoadAsync();
            loading = false;
            StateHasChanged();
        }

        /// <summary>
        /// Used only for the first load. It makes the same call as RefreshAsync.
        /// </summary>
        private async Task LoadAsync()
        {
            workspace = await ApiClient.GetAssignmentWorkspaceAsync();
        }

        /// <summary>
        /// Does not check the ids itself and relies on the button being disabled until both are
        /// above zero. During the awaited call Blazor re-renders, so busy already shows the buttons
        /// as disabled.
        /// </summary>
        private async Task AssignAsync()
        {
            busy = true;
            var (assignment, error) = await ApiClient.AssignPackageAsync(new AssignPackageRequest(selectedCustomerId, selectedPackageId));
            busy = false;
            // On failure it uses the server's error text or a fallback. On success the message
            // names the root username returned in the assignment.
            Show(assignment is not null, assignment is null
                ? error ?? "Package could not be assigned."
                : $"Package assigned. Root user '{assignment.RootUsername}' is ready with default password 'admin'.");
            // Selections are cleared only on success, so a failed attempt can be retried without
            // choosing again.
            if (assignment is not null)
            {
                selectedCustomerId = 0;
                selectedPackageId = 0;
            }
            // Reloads even after a failure so the counts and register match the server. If this
            // reload returns null, the page falls back to the load-error section.
            await RefreshAsync();
        }

        /// <summary>
        /// Removes on one click with no confirmation step. Busy handling, messages and reload
        /// follow the same pattern as AssignAsync.
        /// </summary>
        private async Task RemoveAssignmentAsync(long assignmentId)
        {
            busy = true;
            var (success, error) = await ApiClient.DeleteAssignmentAsync(assignmentId);
            busy = false;
            Show(success, success ? "Assignment removed." : error ?? "Assignment could not be removed.");
            await RefreshAsync();
        }

        private async Task RefreshAsync()
        {
            workspace = await ApiClient.GetAssignmentWorkspaceAsync();
        }

        /// <summary>
        /// Sets both fields together so the message text and its success or error styling always
        /// come from the same outcome.
        /// </summary>
        private void Show(bool success, string text)
        {
            succeeded = success;
            message = text;
        }
    }
}
