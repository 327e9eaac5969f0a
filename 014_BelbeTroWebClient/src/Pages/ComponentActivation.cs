/*
 * Blazor page that lets an authenticated user activate package components by submitting an
 * installation ID and a component license key, and lists the components already activated.
 * Rendering picks one of three views in order: a sign-in prompt, a loading notice, or the
 * activation workspace. On the first render only, OnAfterRenderAsync initializes the API client,
 * loads the license state if signed in, clears the loading flag and forces a re-render.
 * ActivateAsync sends the trimmed inputs and shows the outcome. On success it clears the key,
 * refreshes school branding and reloads the state, so the new activation appears in the list.
 */
using Microsoft.AspNetCore.Components;

namespace BelbeTro.Web.Client.Pages;

[Route("/settings/sale-packages/activation")]
public class ComponentActivation : ComponentBase
{
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;
    /// <summary>
    /// Stays null until LoadAsync completes; rendering treats null as enforcement off and an empty
    /// activation list.
    /// </summary>
    private LicenseStateResponse? licenseState;
    /// <summary>
    /// Starts true so the first render, which happens before the API client is initialized, shows
    /// the loading notice instead of an empty workspace; only OnAfterRenderAsync clears it.
    /// </summary>
    private bool loading = true;
    /// <summary>
    /// Bound to the button's disabled attribute, so the button is disabled while an activation
    /// request is awaited.
    /// </summary>
    private bool busy;
    /// <summary>
    /// Chooses between the success and error styling of the message banner.
    /// </summary>
    private bool succeeded;
    /// <summary>
    /// An empty or whitespace-only value hides the banner entirely.
    /// </summary>
    private string message = "";
    /// <summary>
    /// Both inputs are two-way bound on change and are only trimmed when sent.
    /// </summary>
    private string activationInstallationId = "";
    private string activationKey = "";
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddContent(2, "Activate Package");
        }
        ));
        __builder.CloseComponent();
        __builder.AddMarkupContent(3, "\n\n");
        __builder.OpenElement(4, "main");
        __builder.AddAttribute(5, "class", "license-page");
        __builder.OpenElement(6, "header");
        __builder.AddAttribute(7, "class", "license-head");
        __builder.AddMarkupContent(8, "<div><span>Licensing</span><h1>Activate Package</h1><p>Activate the components in your package one key at a time, using the keys provided by your license issuer.</p></div>\n        ");
        __builder.OpenElement(9, "div");
        // When enforcement is enabled the class becomes "enforcement on"; otherwise concatenating
        // null leaves just "enforcement ".
        __builder.AddAttribute(10, "class", "enforcement " + ((licenseState?.EnforcementEnabled ?? false) ? "on" : null));
        __builder.AddMarkupContent(11, "<i class=\"bi bi-shield-lock\"></i>");
        __builder.OpenElement(12, "div");
        __builder.AddMarkupContent(13, "<strong>Enforcement</strong>");
        __builder.OpenElement(14, "small");
        __builder.AddContent(15, (licenseState?.EnforcementEnabled ?? false) ? "Enabled" : "Migration mode");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        // Authentication is checked before loading, so a signed-out user sees the prompt even
        // though loading stays true until first-render setup finishes.
        if (!ApiClient.IsAuthenticated)
        {
            __builder.AddMarkupContent(16, "<section class=\"license-state\">Sign in with your customer root user to activate components.</section>");
        }
        else if (loading)
        {
            __builder.AddMarkupContent(17, "<section class=\"license-state\">Loading activation state...</section>");
        }
        else
        {
            // The banner only appears inside the loaded view, above the workspace.
            if (!string.IsNullOrWhiteSpace(message))
            {
                __builder.OpenElement(18, "div");
                __builder.AddAttribute(19, "class", "license-message " + (succeeded ? "success" : "error"));
                __builder.AddAttribute(20, "role", "status");
                __builder.AddContent(21, message);
                __builder.CloseElement();
            }
            __builder.OpenElement(22, "section");
            __builder.AddAttribute(23, "class", "license-workspace");
            __builder.OpenElement(24, "article");
            __builder.AddAttribute(25, "class", "license-panel activation-panel");
            __builder.AddMarkupContent(26, "<header><div><span>Activation</span><h2>Activate a component</h2></div></header>\n                ");
            __builder.OpenElement(27, "label");
            __builder.AddContent(28, "Installation ID");
            __builder.OpenElement(29, "input");
            __builder.AddAttribute(30, "placeholder", "e.g. SCHOOL-SERVER-01");
            __builder.AddAttribute(31, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(activationInstallationId));
            // The binder writes the field when the browser raises change, typically on blur, not
            // on every keystroke.
            __builder.AddAttribute(32, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => activationInstallationId = __value, activationInstallationId));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(33, "\n                ");
            __builder.OpenElement(34, "label");
            __builder.AddContent(35, "Component license key");
            __builder.OpenElement(36, "textarea");
            __builder.AddAttribute(37, "rows", "3");
            __builder.AddAttribute(38, "placeholder", "LS-COMPONENT-...");
            __builder.AddAttribute(39, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(activationKey));
            __builder.AddAttribute(40, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => activationKey = __value, activationKey));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(41, "\n                ");
            __builder.OpenElement(42, "button");
            __builder.AddAttribute(43, "type", "button");
            __builder.AddAttribute(44, "class", "primary");
            __builder.AddAttribute(45, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ActivateAsync));
            __builder.AddAttribute(46, "disabled", busy);
            __builder.AddMarkupContent(47, "<i class=\"bi bi-unlock\"></i> Activate component");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(48, "\n\n            ");
            __builder.OpenElement(49, "article");
            __builder.AddAttribute(50, "class", "license-panel");
            __builder.AddMarkupContent(51, "<header><div><span>Activated components</span><h2>Current activations</h2></div></header>\n                ");
            __builder.OpenElement(52, "div");
            __builder.AddAttribute(53, "class", "activation-list");
            // Guards against a failed or skipped load; activations render in the order the state
            // returns them.
            if (licenseState != null)
                foreach (var activation in licenseState.Activations)
                {
                    __builder.OpenElement(54, "div");
                    __builder.AddMarkupContent(55, "<i class=\"bi bi-check-circle-fill\"></i>");
                    __builder.OpenElement(56, "span");
                    __builder.OpenElement(57, "strong");
                    __builder.AddContent(58, activation.ComponentName);
                    __builder.CloseElement();
                    __builder.OpenElement(59, "small");
                    __builder.AddContent(60, activation.ComponentKey);
                    __builder.AddMarkupContent(61, " · ");
                    // Converts the activation time to the viewer's local time and formats it as
                    // two-digit day, abbreviated month, four-digit year and 24-hour time.
                    __builder.AddContent(62, activation.ActivatedAt.ToLocalTime().ToString("dd MMM yyyy HH:mm"));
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

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Initialization needs to run only once, and later renders skip it.
        if (!firstRender) return;
        await ApiClient.InitializeAsync();
        if (ApiClient.IsAuthenticated) await LoadAsync();
        // Cleared whether or not the user is authenticated. StateHasChanged is required because
        // finishing OnAfterRenderAsync does not trigger a re-render by itself.
        loading = false;
        StateHasChanged();
    }

    private async Task LoadAsync()
    {
        // Replaces the whole state, which drives both the enforcement badge and the activation
        // list.
        licenseState = await ApiClient.GetLicenseStateAsync();
    }

    private async Task ActivateAsync()
    {
        busy = true;
        // The call returns either a result or an error text. Both inputs are trimmed so stray
        // whitespace from pasting a key does not reach the server.
        var (result, err) = await ApiClient.ActivateComponentLicenseAsync(new ActivateComponentRequest(activationKey.Trim(), activationInstallationId.Trim()));
        busy = false;
        // On failure the server's error is shown, falling back to "Activation failed." when none
        // is given. On success the message names the activated component and the school.
        Show(result != null, result == null ? (err ?? "Activation failed.") : $"{result.ComponentName} activated for {result.SchoolName}.");
        // The installation ID is kept so further keys can be entered for the same installation.
        // The branding refresh and state reload run only after a successful activation.
        if (result != null) { activationKey = ""; await ApiClient.RefreshSchoolBrandingAsync(); await LoadAsync(); }
    }

    /// <summary>
    /// Sets both banner fields together. The re-render comes from the event handler completing, not
    /// from this method.
    /// </summary>
    private void Show(bool success, string text) { succeeded = success; message = text; }
}
