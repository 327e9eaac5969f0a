/*
 * A Blazor page that lets a signed-in user with settings access view and edit the school's name,
 * contact details and theme, then save them through the API client. After the first render,
 * OnAfterRenderAsync fills the shared form object from the server, or from session values and
 * defaults if that fails, and then triggers a render. BuildRenderTree picks a loading, sign-in,
 * no-access or form view. Text inputs write into the form on every keystroke, and the theme select
 * also applies a live preview through JavaScript. A valid submit saves name, contact and theme in
 * that order, stopping at the first error.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace BelbeTro.Web.Client.Pages;

[Route("/settings/school-profile")]
public class SchoolProfileSettings : ComponentBase
{
    private const string HeaderMarkup =
        "<header class=\"profile-head\"><span>School profile</span>" +
        "<h1>Give the school its official identity</h1>" +
        "<p>Set the school or college name and the contact details shown across BelbeTros365 and printed documents. " +
        "Save this profile first so every role track and report uses the same identity.</p></header>";

    /// <summary>
    /// The array order is the option order in the select; an empty value means no override, and
    /// PreviewThemeAsync sends it to JavaScript as null.
    /// </summary>
    private static readonly (string Value, string Label)[] ThemeOptions =
    {
        ("", "Use published customer theme"),
        ("bright-campus", "Bright Campus (Blue / Orange / Red)"),
        ("classic-blue", "Classic Blue"),
        ("orange-blue", "Orange & Blue"),
        ("orange-white", "Orange & White"),
        ("red-blue", "Red & Blue"),
        ("red-white", "Red & White"),
        ("modern-teal", "Blue Campus (legacy key)"),
        ("academic-green", "Blue Soft (legacy key)"),
        ("warm-burgundy", "Blue Warm (legacy key)")
    };

    /// <summary>
    /// Access is checked against the "/settings" route rather than this page's own route, using the
    /// roles of the current session.
    /// </summary>
    private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/settings", ApiClient.Session?.Roles);

    /// <summary>
    /// Set only at the end of OnAfterRenderAsync, after the load attempt; until then the page shows
    /// the loading panel, and the flag stops a second load.
    /// </summary>
    private bool initialized;
    private bool isSaving;
    private bool saved;
    private string? statusMessage;
    /// <summary>
    /// This single instance is the EditForm model, the target of every input handler and the source
    /// for SaveAsync, so all three see the same values.
    /// </summary>
    private readonly SchoolProfileForm form = new();
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "School Profile")));
        builder.CloseComponent();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "profile-shell");
        builder.AddMarkupContent(4, HeaderMarkup);

        // Loading is checked first, so authentication and access are judged only after
        // ApiClient.InitializeAsync has run.
        if (!initialized)
        {
            builder.AddMarkupContent(5, "<section class=\"profile-panel\">Loading school profile...</section>");
        }
        else if (!ApiClient.IsAuthenticated)
        {
            builder.AddMarkupContent(6, "<section class=\"profile-panel\">Sign in from the dashboard to manage the school profile.</section>");
        }
        else if (!HasAccess)
        {
            builder.AddMarkupContent(7, "<section class=\"profile-panel\">You do not have access to school settings.</section>");
        }
        else
        {
            builder.OpenComponent<EditForm>(8);
            builder.AddComponentParameter(9, "Model", form);
            // OnValidSubmit fires only after the DataAnnotationsValidator has passed every
            // attribute on SchoolProfileForm.
            builder.AddComponentParameter(10, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SaveAsync));
            builder.AddComponentParameter(11, "class", "profile-panel");
            // The EditContext argument is ignored; the method group BuildFormContent is returned
            // as the child fragment.
            builder.AddComponentParameter(12, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    private void BuildFormContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DataAnnotationsValidator>(0);
        builder.CloseComponent();

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "identity-preview");
        builder.OpenComponent<SchoolBrand>(3);
        builder.AddComponentParameter(4, "SchoolName", form.SchoolName);
        builder.AddComponentParameter(5, "Subtitle", "School Management System");
        builder.CloseComponent();
        builder.AddMarkupContent(6, "<span>Identity preview</span>");
        builder.CloseElement();

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "profile-form");
        // Each field gets one sequence number here; AddTextField opens a region, so its inner
        // numbers can restart at 0 for every field.
        AddTextField(builder, 9, "School or college name", null, form.SchoolName, OnSchoolNameInput, "200", "organization", () => form.SchoolName, null);
        AddTextField(builder, 10, "Your name", null, form.ContactName, OnContactNameInput, "160", "name", () => form.ContactName, null);
        AddTextField(builder, 11, "Email", "email", form.Email, OnEmailInput, "200", "email", () => form.Email,
            "Used as the school contact email on documents and communication.");
        AddTextField(builder, 12, "Phone / WhatsApp", null, form.Phone, OnPhoneInput, "40", "tel", () => form.Phone, null);
        AddThemeField(builder, 13);
        builder.CloseElement();

        // No status line appears until SaveAsync sets a message; its CSS class follows the saved
        // flag.
        if (!string.IsNullOrWhiteSpace(statusMessage))
        {
            builder.OpenElement(14, "p");
            builder.AddAttribute(15, "class", "save-status " + (saved ? "success" : "error"));
            builder.AddContent(16, statusMessage);
            builder.CloseElement();
        }

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "profile-actions");
        builder.OpenElement(19, "button");
        builder.AddAttribute(20, "type", "submit");
        // The button is disabled while a save is running, which blocks a second submit; Blazor
        // leaves out a false boolean attribute.
        builder.AddAttribute(21, "disabled", isSaving);
        if (isSaving)
        {
            builder.AddMarkupContent(22, "<span class=\"spinner-border spinner-border-sm\" aria-hidden=\"true\"></span><span>Saving…</span>");
        }
        else
        {
            builder.AddMarkupContent(23, "<i class=\"bi bi-check2\" aria-hidden=\"true\"></i><span>Save school profile</span>");
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    private void AddTextField(RenderTreeBuilder builder, int sequence, string caption, string? type, string value,
        Action<ChangeEventArgs> onInput, string maxLength, string autocomplete, Expression<Func<string>> field, string? hint)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.OpenElement(1, "span");
        builder.AddContent(2, caption);
        builder.CloseElement();

        builder.OpenElement(3, "input");
        builder.AddAttribute(4, "class", "profile-input");
        // Only the Email field passes a type, so the other inputs use the browser's default text
        // type.
        if (type is not null) builder.AddAttribute(5, "type", type);
        builder.AddAttribute(6, "value", value);
        // Using oninput rather than onchange updates the form on every keystroke, so the identity
        // preview follows typing.
        builder.AddAttribute(7, "oninput", EventCallback.Factory.Create(this, onInput));
        builder.AddAttribute(8, "maxlength", maxLength);
        builder.AddAttribute(9, "autocomplete", autocomplete);
        // A name with no value is rendered as the boolean attribute required.
        builder.AddAttribute(10, "required");
        builder.CloseElement();

        // ValidationMessage uses the field expression to find this property's messages in the
        // EditContext cascaded by EditForm.
        builder.OpenComponent<ValidationMessage<string>>(11);
        builder.AddComponentParameter(12, "For", field);
        builder.CloseComponent();

        if (hint is not null)
        {
            builder.OpenElement(13, "small");
            builder.AddContent(14, hint);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddThemeField(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddMarkupContent(1, "<span>Application theme</span>");

        // InputSelect takes part in the EditContext, and like other InputBase components it needs
        // a ValueExpression along with Value and ValueChanged.
        builder.OpenComponent<InputSelect<string>>(2);
        builder.AddComponentParameter(3, "class", "profile-input");
        builder.AddComponentParameter(4, "Value", form.ThemeKey);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, OnThemeChangedAsync));
        builder.AddComponentParameter(6, "ValueExpression", (Expression<Func<string>>)(() => form.ThemeKey));
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)BuildThemeOptions);
        builder.CloseComponent();

        builder.AddMarkupContent(8, "<small>Takes effect immediately and overrides the theme selected during publish.</small>");
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static void BuildThemeOptions(RenderTreeBuilder builder)
    {
        // Every option reuses the same sequence numbers; this works because the list is static, so
        // the diff never sees options added or removed.
        foreach (var option in ThemeOptions)
        {
            builder.OpenElement(0, "option");
            builder.AddAttribute(1, "value", option.Value);
            builder.AddContent(2, option.Label);
            builder.CloseElement();
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Loading runs once, on the first render only; the initialized check also covers any later
        // call.
        if (!firstRender || initialized) return;
        try
        {
            await ApiClient.InitializeAsync();
            var current = await ApiClient.GetSchoolBrandingAsync();
            form.SchoolName = current.SchoolName;
            // A null server theme becomes an empty string, which selects the "Use published
            // customer theme" option.
            form.ThemeKey = current.ThemeKey ?? string.Empty;
            // Server values win, then session values, then empty; for example, a null ContactName
            // with a session DisplayName of "A" gives "A".
            form.ContactName = current.ContactName ?? ApiClient.Session?.DisplayName ?? string.Empty;
            form.Email = current.Email ?? ApiClient.Session?.Email ?? string.Empty;
            form.Phone = current.Phone ?? ApiClient.Session?.Phone ?? string.Empty;
        }
        catch
        {
            form.SchoolName = "School Management System";
            form.ThemeKey = string.Empty;
            form.ContactName = ApiClient.Session?.DisplayName ?? string.Empty;
            form.Email = ApiClient.Session?.Email ?? string.Empty;
            form.Phone = ApiClient.Session?.Phone ?? string.Empty;
        }
        initialized = true;
        // OnAfterRenderAsync does not re-render on its own, so without this call the loading panel
        // would stay.
        StateHasChanged();
    }

    private void OnSchoolNameInput(ChangeEventArgs args)
    {
        form.SchoolName = args.Value?.ToString() ?? string.Empty;
    }

    private void OnContactNameInput(ChangeEventArgs args)
    {
        form.ContactName = args.Value?.ToString() ?? string.Empty;
    }

    private void OnEmailInput(ChangeEventArgs args)
    {
        form.Email = args.Value?.ToString() ?? string.Empty;
    }

    private void OnPhoneInput(ChangeEventArgs args)
    {
        form.Phone = args.Value?.ToString() ?? string.Empty;
    }

    /// <summary>
    /// The preview is applied right away, but the theme is stored on the server only when the form
    /// is submitted.
    /// </summary>
    private Task OnThemeChangedAsync(string value)
    {
        form.ThemeKey = value;
        return PreviewThemeAsync();
    }

    /// <summary>
    /// Each save runs only if the step before it returned null. For example, if the name save
    /// returns "X", contactError and error both become "X" and the later calls are skipped.
    /// </summary>
    private async Task SaveAsync()
    {
        isSaving = true;
        statusMessage = null;
        try
        {
            var nameError = await ApiClient.SaveSchoolNameAsync(form.SchoolName);
            var contactError = nameError is null
                ? await ApiClient.SaveSchoolContactAsync(form.ContactName, form.Email, form.Phone)
                : nameError;
            var error = contactError is null
                ? await ApiClient.SaveThemeAsync(form.ThemeKey)
                : contactError;
            // A save counts as successful only when all three steps returned null.
            saved = nameError is null && contactError is null && error is null;
            statusMessage = saved
                ? "School profile saved. Name, contact details, and theme are updated."
                : error ?? contactError ?? nameError ?? "The school profile could not be saved.";
        }
        catch (Exception exception)
        {
            saved = false;
            // Exceptions are shown with their message and are not rethrown, so the page stays
            // usable.
            statusMessage = "The school profile could not be saved. " + exception.Message;
        }
        finally
        {
            // Event callbacks render when the handler first yields and again when it completes, so
            // the spinner shows during the awaits and clears after this reset.
            isSaving = false;
        }
    }

    private async Task PreviewThemeAsync()
    {
        try
        {
            // A blank key is sent as null, which selects the option for the published customer
            // theme; any interop failure is ignored, so a failed preview never blocks editing.
            await JS.InvokeVoidAsync("belbeTroTheme.apply",
                string.IsNullOrWhiteSpace(form.ThemeKey) ? null : form.ThemeKey);
        }
        catch { /* live preview is best-effort */ }
    }

    /// <summary>
    /// These rules are checked by the DataAnnotationsValidator before submit; ThemeKey has no
    /// rules, so an empty theme is valid.
    /// </summary>
    private sealed class SchoolProfileForm
    {
        /// <summary>
        /// The 200-character limit matches the input's maxlength, and names shorter than two
        /// characters are rejected.
        /// </summary>
        [Required(ErrorMessage = "Enter the school or college name.")]
        [StringLength(200, MinimumLength = 2, ErrorMessage = "School name must contain 2 to 200 characters.")]
        public string SchoolName { get; set; } = string.Empty;

        [Required(ErrorMessage = "Enter your name.")]
        [StringLength(160, MinimumLength = 1, ErrorMessage = "Name must contain 1 to 160 characters.")]
        public string ContactName { get; set; } = string.Empty;

        /// <summary>
        /// The format is checked by EmailAddress, and the length is capped at 200 with no minimum;
        /// an empty value is caught by Required.
        /// </summary>
        [Required(ErrorMessage = "Enter an email address.")]
        [EmailAddress(ErrorMessage = "Enter a valid email address.")]
        [StringLength(200, ErrorMessage = "Email must be at most 200 characters.")]
        public string Email { get; set; } = string.Empty;

        /// <summary>
        /// Phone numbers must have 5 to 40 characters, matching the input's maxlength of 40.
        /// </summary>
        [Required(ErrorMessage = "Enter a phone or WhatsApp number.")]
        [StringLength(40, MinimumLength = 5, ErrorMessage = "Phone must contain 5 to 40 characters.")]
        public string Phone { get; set; } = string.Empty;

        public string ThemeKey { get; set; } = string.Empty;
    }
}
