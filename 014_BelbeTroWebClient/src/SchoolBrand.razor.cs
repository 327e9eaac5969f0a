/*
 * Renders a school logo with a name and subtitle, filling unset parts from branding data supplied
 * by the API client. Branding starts as a default that holds only a name. It is fetched once after
 * the first render and replaced whenever the client raises SchoolBrandingChanged. The handler is
 * attached in OnInitialized and detached in Dispose. A non-blank SchoolName parameter overrides
 * the fetched name, and PreferProvidedSubtitle makes the Subtitle parameter win over fetched
 * address or contact lines.
 */
using System.Linq;
using Microsoft.AspNetCore.Components.Rendering;

namespace BelbeTro.Web.Client;

public class SchoolBrand : Microsoft.AspNetCore.Components.ComponentBase, System.IDisposable
{
    private const string DefaultSchoolName = "School Management System";

    /// <summary>
    /// Ensures the branding fetch runs at most once per component instance.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// Placeholder for renders before the fetch finishes. Its null fields send LogoSource to a
    /// bundled image and leave the contact subtitle empty.
    /// </summary>
    private SchoolBrandingResponse branding = new(DefaultSchoolName, null, null, null, null, null, null);

    [Microsoft.AspNetCore.Components.Inject]
    private BelbeTroApiClient ApiClient { get; set; } = null!;

    [Microsoft.AspNetCore.Components.Parameter]
    public string? SchoolName { get; set; }

    [Microsoft.AspNetCore.Components.Parameter]
    public string Subtitle { get; set; } = "Affiliated with B.I.S.E. Sahiwal";

    [Microsoft.AspNetCore.Components.Parameter]
    public bool ShowText { get; set; } = true;

    [Microsoft.AspNetCore.Components.Parameter]
    public bool ShowLogo { get; set; } = true;

    [Microsoft.AspNetCore.Components.Parameter]
    public string? Class { get; set; }

    [Microsoft.AspNetCore.Components.Parameter]
    public bool PreferProvidedSubtitle { get; set; }

    /// <summary>
    /// A whitespace-only SchoolName counts as not provided.
    /// </summary>
    private string DisplaySchoolName => string.IsNullOrWhiteSpace(SchoolName) ? branding.SchoolName : SchoolName;
    private string? DisplaySubtitle
    {
        get
        {
            if (PreferProvidedSubtitle)
            {
                return Subtitle;
            }

            // Without the preference flag, fetched address or contact lines win, and Subtitle is
            // used only when the branding has neither.
            var contactSubtitle = BuildContactSubtitle(branding);
            return string.IsNullOrWhiteSpace(contactSubtitle) ? Subtitle : contactSubtitle;
        }
    }

    /// <summary>
    /// Precedence is the branding LogoUrl first, then one of two bundled images chosen by
    /// HasTrialSchoolContext.
    /// </summary>
    private string LogoSource =>
        !string.IsNullOrWhiteSpace(branding.LogoUrl) ? branding.LogoUrl
        : !ApiClient.HasTrialSchoolContext ? "/school-assets/logo1.png"
        : "/product-media/demo-school-and-college-logo.png";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // A null Class leaves a trailing space in the class list, which browsers ignore.
        builder.AddAttribute(1, "class", "school-brand " + Class);

        if (ShowLogo)
        {
            builder.OpenElement(2, "img");
            builder.AddAttribute(3, "src", LogoSource);
            builder.AddAttribute(4, "alt", DisplaySchoolName + " logo");
            builder.CloseElement();
        }

        if (ShowText)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "school-brand-copy");
            builder.OpenElement(7, "strong");
            builder.AddContent(8, DisplaySchoolName);
            builder.CloseElement();

            var subtitle = DisplaySubtitle;
            // The span is skipped for a blank subtitle, for example when PreferProvidedSubtitle is
            // set and Subtitle is empty.
            if (!string.IsNullOrWhiteSpace(subtitle))
            {
                builder.OpenElement(9, "span");
                builder.AddContent(10, subtitle);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override void OnInitialized() =>
        ApiClient.SchoolBrandingChanged += OnSchoolBrandingChanged;

    protected override async System.Threading.Tasks.Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender || initialized)
        {
            return;
        }

        initialized = true;
        try
        {
            branding = await ApiClient.GetSchoolBrandingAsync();
        }
        catch
        {
            branding = new SchoolBrandingResponse(DefaultSchoolName, null, null, null, null, null, null);
        }

        // OnAfterRenderAsync does not re-render by itself, so the fetched branding is shown only
        // through this call.
        StateHasChanged();
    }

    private void OnSchoolBrandingChanged(SchoolBrandingResponse updatedBranding)
    {
        branding = updatedBranding;
        // The event can be raised outside the renderer's synchronization context, so the re-render
        // is marshalled through InvokeAsync and the returned task is discarded.
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// A non-blank address replaces everything else. Otherwise email and phone are trimmed and
    /// blank parts dropped. Both present gives two lines joined by '\n', one present gives that
    /// line alone, and neither gives null.
    /// </summary>
    private static string? BuildContactSubtitle(SchoolBrandingResponse value)
    {
        if (!string.IsNullOrWhiteSpace(value.SchoolAddress))
        {
            return value.SchoolAddress.Trim();
        }

        var contactLines = new[] { value.Email, value.Phone }
            .Where(part => !string.IsNullOrWhiteSpace(part))
            .Select(part => part!.Trim())
            .ToArray();

        return contactLines.Length > 0 ? string.Join('\n', contactLines) : null;
    }

    /// <summary>
    /// Unsubscribing stops the API client from holding and calling into a disposed component.
    /// </summary>
    public void Dispose() => ApiClient.SchoolBrandingChanged -= OnSchoolBrandingChanged;
}
