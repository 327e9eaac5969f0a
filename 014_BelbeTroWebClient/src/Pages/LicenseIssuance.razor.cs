/*
 * Renders a Blazor page where a SuperAdmin issues signed component license keys for an existing
 * customer/package assignment. On the first render, OnAfterRenderAsync initializes the API client,
 * loads the workspace if the user is authenticated and has the role, then clears the loading flag
 * and re-renders. BuildRenderTree picks a single state message or the workspace. The workspace's
 * issue form and assignment register share selectedAssignmentId, so selecting a row in either one
 * updates both. IssueAsync posts the form, stores the returned bundle, reports the outcome and
 * reloads the workspace, and DownloadLicenseAsync saves that stored bundle as JSON through
 * JavaScript interop.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace BelbeTro.Web.Client.Pages;

[Route("/settings/sale-packages/licenses")]
public class LicenseIssuance : ComponentBase
{
    /// <summary>
    /// Stays null both before loading and after a failed load; the loading flag is what tells these
    /// two cases apart in BuildRenderTree.
    /// </summary>
    private LicenseIssuanceWorkspaceResponse? workspace;
    private IssuedLicenseResponse? issuedLicense;
    /// <summary>
    /// Starts true so the page shows the loading text until OnAfterRenderAsync finishes its first
    /// pass.
    /// </summary>
    private bool loading = true;
    private bool busy;
    private bool succeeded;
    private string? message;
    /// <summary>
    /// Zero means nothing is selected and matches the placeholder option's value "0"; the generate
    /// button stays disabled while this is zero or below.
    /// </summary>
    private long selectedAssignmentId;
    /// <summary>
    /// DateTime.Today is read when the component is constructed, so the default window runs from
    /// that day to the same date one year later.
    /// </summary>
    private DateTime validFrom = DateTime.Today;
    private DateTime validUntil = DateTime.Today.AddYears(1);
    /// <summary>
    /// An empty or whitespace value is sent as null, leaving the keys unbound to any installation.
    /// </summary>
    private string issueInstallationId = "";
    /// <summary>
    /// Cleared only after a successful issue, so after a failure the user can retry without
    /// retyping it.
    /// </summary>
    private string ownerPassword = "";

    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// SuperAdmin is the only role that opens the workspace; the session may be null, and its roles
    /// are passed through as they are.
    /// </summary>
    private bool HasAccess => RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, ["SuperAdmin"]);

    /// <summary>
    /// Sequence numbers must stay fixed for each source position so the renderer can diff frames;
    /// loops reuse the same numbers on every iteration.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "License Issuance")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        builder.OpenElement(4, "main");
        builder.AddAttribute(5, "class", "license-page");
        builder.AddMarkupContent(6, "<header class=\"license-head\"><div><span>Administration / Licensing</span><h1>License Issuance</h1><p>Generate customer-scoped, signed component license keys for an existing package assignment.</p></div></header>");

        // The order of the checks matters: an unauthenticated user sees the sign-in text even
        // while loading is still true, and a failed load shows the error only after loading ends.
        if (!ApiClient.IsAuthenticated)
            builder.AddMarkupContent(7, "<section class=\"license-state\">Sign in to issue license keys.</section>");
        else if (!HasAccess)
            builder.AddMarkupContent(8, "<section class=\"license-state\">License Issuance is restricted to SuperAdmin.</section>");
        else if (loading)
            builder.AddMarkupContent(9, "<section class=\"license-state\">Loading package assignments...</section>");
        else if (workspace is null)
            builder.AddMarkupContent(10, "<section class=\"license-state error\">The license issuance workspace could not be loaded. Apply the Sale Package Management database migration and retry.</section>");
        else
            RenderWorkspace(builder, workspace);

        builder.CloseElement();
    }

    private void RenderWorkspace(RenderTreeBuilder builder, LicenseIssuanceWorkspaceResponse current)
    {
        // A null or whitespace message renders nothing; otherwise the last Show call decides
        // between the success and error styles.
        if (!string.IsNullOrWhiteSpace(message))
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "license-message " + (succeeded ? "success" : "error"));
            builder.AddAttribute(13, "role", "status");
            builder.AddContent(14, message);
            builder.CloseElement();
        }

        builder.OpenElement(15, "section");
        builder.AddAttribute(16, "class", "license-workspace");
        RenderIssuePanel(builder, current);
        builder.AddMarkupContent(95, "\n\n            ");
        RenderAssignmentRegister(builder, current);
        builder.CloseElement();
    }

    private void RenderIssuePanel(RenderTreeBuilder builder, LicenseIssuanceWorkspaceResponse current)
    {
        builder.OpenElement(17, "article");
        builder.AddAttribute(18, "class", "license-panel issue-panel");
        builder.AddMarkupContent(19, "<header><div><span>License issuance</span><h2>Generate customer keys</h2></div></header>\n                ");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "form-grid issue-fields");

        builder.OpenElement(22, "label");
        builder.AddContent(23, "Assignment");
        builder.OpenElement(24, "select");
        // The option values are strings, so the binder parses the chosen value back into a long;
        // SetUpdatesAttributeName keeps the rendered value attribute in step with that binding.
        builder.AddAttribute(25, "value", BindConverter.FormatValue(selectedAssignmentId, (CultureInfo?)null));
        builder.AddAttribute(26, "onchange", EventCallback.Factory.CreateBinder(this, (long value) => selectedAssignmentId = value, selectedAssignmentId, (CultureInfo?)null));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(27, "option");
        builder.AddAttribute(28, "value", "0");
        builder.AddContent(29, "Select customer / package assignment");
        builder.CloseElement();
        foreach (var assignment in current.Assignments)
        {
            builder.OpenElement(30, "option");
            builder.AddAttribute(31, "value", assignment.AssignmentId);
            builder.AddContent(32, assignment.SchoolName);
            builder.AddContent(33, " → ");
            builder.AddContent(34, assignment.PackageName);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(35, "\n                    ");

        builder.OpenElement(36, "label");
        builder.AddContent(37, "Valid from");
        builder.OpenElement(38, "input");
        builder.AddAttribute(39, "type", "date");
        // Date inputs exchange values as yyyy-MM-dd, so both formatting and parsing use the
        // invariant culture instead of the user's locale.
        builder.AddAttribute(40, "value", BindConverter.FormatValue(validFrom, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.AddAttribute(41, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => validFrom = value, validFrom, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(42, "\n                    ");

        builder.OpenElement(43, "label");
        builder.AddContent(44, "Valid until");
        builder.OpenElement(45, "input");
        builder.AddAttribute(46, "type", "date");
        builder.AddAttribute(47, "value", BindConverter.FormatValue(validUntil, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.AddAttribute(48, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => validUntil = value, validUntil, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(49, "\n                    ");

        builder.OpenElement(50, "label");
        builder.AddContent(51, "Owner password");
        builder.OpenElement(52, "input");
        builder.AddAttribute(53, "type", "password");
        builder.AddAttribute(54, "placeholder", "Required for every license issue");
        builder.AddAttribute(55, "value", BindConverter.FormatValue(ownerPassword, (CultureInfo?)null));
        // The onchange binding updates the field when the input commits its value, not on every
        // keystroke.
        builder.AddAttribute(56, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => ownerPassword = value, ownerPassword, (CultureInfo?)null));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(57, "\n                    ");

        builder.OpenElement(58, "label");
        builder.AddAttribute(59, "class", "wide");
        builder.AddContent(60, "Installation ID");
        builder.OpenElement(61, "input");
        builder.AddAttribute(62, "placeholder", "Optional; bind keys to a known installation");
        builder.AddAttribute(63, "value", BindConverter.FormatValue(issueInstallationId, (CultureInfo?)null));
        builder.AddAttribute(64, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => issueInstallationId = value, issueInstallationId, (CultureInfo?)null));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(65, "\n                ");

        builder.OpenElement(66, "button");
        builder.AddAttribute(67, "type", "button");
        builder.AddAttribute(68, "class", "primary");
        builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, IssueAsync));
        // The button is also disabled while a request is in flight, because Blazor re-renders
        // while the click handler is still awaiting.
        builder.AddAttribute(70, "disabled", busy || selectedAssignmentId <= 0);
        builder.AddMarkupContent(71, "<i class=\"bi bi-key\"></i> Generate signed keys");
        builder.CloseElement();

        // Whatever the last issue attempt returned stays shown, and a failed attempt sets it to
        // null, hiding the previous bundle.
        if (issuedLicense is not null)
            RenderIssuedLicense(builder, issuedLicense);

        builder.CloseElement();
    }

    private void RenderIssuedLicense(RenderTreeBuilder builder, IssuedLicenseResponse license)
    {
        builder.OpenElement(72, "section");
        builder.AddAttribute(73, "class", "issued-license");

        builder.OpenElement(74, "header");
        builder.OpenElement(75, "div");
        builder.OpenElement(76, "strong");
        builder.AddContent(77, license.LicenseNumber);
        builder.CloseElement();
        builder.OpenElement(78, "small");
        builder.AddMarkupContent(79, "Signed key bundle · ");
        // Only the first 12 characters of the thumbprint are displayed, followed by an ellipsis.
        builder.AddContent(80, license.PublicKeyThumbprint.Substring(0, 12));
        builder.AddContent(81, "...");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(82, "button");
        builder.AddAttribute(83, "type", "button");
        builder.AddAttribute(84, "class", "secondary");
        builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DownloadLicenseAsync));
        builder.AddMarkupContent(86, "<i class=\"bi bi-download\"></i> Download");
        builder.CloseElement();
        builder.CloseElement();

        // Shows one row per component key, giving its name, its key identifier and the signed
        // license key.
        foreach (var key in license.ComponentKeys)
        {
            builder.OpenElement(87, "div");
            builder.OpenElement(88, "span");
            builder.OpenElement(89, "strong");
            builder.AddContent(90, key.ComponentName);
            builder.CloseElement();
            builder.OpenElement(91, "small");
            builder.AddContent(92, key.ComponentKey);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(93, "code");
            builder.AddContent(94, key.LicenseKey);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderAssignmentRegister(RenderTreeBuilder builder, LicenseIssuanceWorkspaceResponse current)
    {
        builder.OpenElement(96, "article");
        builder.AddAttribute(97, "class", "license-panel");
        builder.AddMarkupContent(98, "<header><div><span>Assignment register</span><h2>Assigned packages</h2></div></header>\n                ");
        builder.OpenElement(99, "div");
        builder.AddAttribute(100, "class", "customer-list");

        foreach (var item in current.Assignments)
        {
            builder.OpenElement(101, "div");
            // Concatenating null leaves "customer-row " with a trailing space, so only the row
            // whose id matches the current selection gets the selected class.
            builder.AddAttribute(102, "class", "customer-row " + (selectedAssignmentId == item.AssignmentId ? "selected" : null));

            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "class", "meta");
            builder.OpenElement(105, "strong");
            builder.AddContent(106, item.SchoolName);
            builder.CloseElement();
            builder.AddContent(107, " → ");
            builder.OpenElement(108, "strong");
            builder.AddContent(109, item.PackageName);
            builder.CloseElement();
            builder.AddMarkupContent(110, "\n                                ");
            builder.OpenElement(111, "small");
            builder.AddContent(112, "Root user: ");
            builder.OpenElement(113, "code");
            builder.AddContent(114, item.RootUsername);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(115, "\n                            ");

            builder.OpenElement(116, "div");
            builder.AddAttribute(117, "class", "actions");
            builder.OpenElement(118, "button");
            builder.AddAttribute(119, "type", "button");
            builder.AddAttribute(120, "class", "secondary");
            // The foreach variable is fresh on each iteration, so every button's lambda captures
            // its own row and selects that assignment.
            builder.AddAttribute(121, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => selectedAssignmentId = item.AssignmentId));
            builder.AddContent(122, "Select");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// OnAfterRenderAsync does not trigger a re-render on its own, so StateHasChanged at the end is
    /// what replaces the loading text.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Initialization and loading run once for the component's lifetime; later renders skip
        // them.
        if (!firstRender) return;
        await ApiClient.InitializeAsync();
        // Without authentication or the role, no request is made, but loading still becomes false
        // and the matching state message shows.
        if (ApiClient.IsAuthenticated && HasAccess)
            await LoadAsync();
        loading = false;
        StateHasChanged();
    }

    private async Task LoadAsync()
    {
        // A null result renders the error panel that asks for the migration to be applied.
        workspace = await ApiClient.GetLicenseIssuanceWorkspaceAsync();
    }

    private async Task IssueAsync()
    {
        // This repeats the disabled-button rule so that the handler cannot submit without a
        // selected assignment.
        if (selectedAssignmentId <= 0) return;
        // The password is checked before busy is set, so this path leaves the form fully enabled
        // and only shows the error.
        if (string.IsNullOrWhiteSpace(ownerPassword)) { Show(false, "Owner password is required before generating a license."); return; }
        busy = true;
        // The call returns a tuple in which license is set on success, and error may carry a
        // message when it is null.
        var (license, error) = await ApiClient.IssueSalePackageLicenseAsync(new IssueLicenseRequest(
            selectedAssignmentId,
            validFrom,
            validUntil,
            string.IsNullOrWhiteSpace(issueInstallationId) ? null : issueInstallationId,
            ownerPassword));
        busy = false;
        issuedLicense = license;
        if (issuedLicense is not null) ownerPassword = string.Empty;
        // For example, a bundle with three keys shows "Issued 3 signed component keys."; on
        // failure a null error falls back to the generic text.
        Show(issuedLicense is not null, issuedLicense is null ? error ?? "License could not be issued." : $"Issued {issuedLicense.ComponentKeys.Count} signed component keys.");
        // The workspace is reloaded after every attempt; if that reload returns null, the page
        // switches to the error state and the issued bundle is no longer shown.
        await RefreshAsync();
    }

    private async Task DownloadLicenseAsync()
    {
        if (issuedLicense is null) return;
        // The whole response is serialized with indentation, so the file holds the license number,
        // thumbprint and every component key that was shown.
        var payload = JsonSerializer.Serialize(issuedLicense, new JsonSerializerOptions { WriteIndented = true });
        var bytes = Encoding.UTF8.GetBytes(payload);
        // The JavaScript function receives the file name, the MIME type and the Base64 content; a
        // license number N yields a file named N.license.json.
        await JS.InvokeVoidAsync("belbeTroFiles.download", $"{issuedLicense.LicenseNumber}.license.json", "application/json", Convert.ToBase64String(bytes));
    }

    private async Task RefreshAsync()
    {
        // Uses the same call as LoadAsync, and it replaces the workspace with whatever comes back,
        // including null.
        workspace = await ApiClient.GetLicenseIssuanceWorkspaceAsync();
    }

    /// <summary>
    /// Sets both the outcome flag and the text, which RenderWorkspace reads on the next render to
    /// choose the banner style.
    /// </summary>
    private void Show(bool success, string text) { succeeded = success; message = text; }
}
