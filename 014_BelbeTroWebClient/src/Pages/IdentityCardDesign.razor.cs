/*
 * Blazor page for editing student identity card templates. On the first render it initializes the
 * API client, and only if the user passes the route's role check does it load school branding and
 * the template list, then selects one. The editable fields are flat private state: ApplyTemplate
 * copies a server template into them, PreviewTemplate rebuilds a template from them, and SaveAsync
 * sends them back. Save and a successful delete both reload the list, so the selection and fields
 * follow what the server returns.
 */
using BelbeTro.Web.Client.Components;
using Microsoft.AspNetCore.Components;

namespace BelbeTro.Web.Client.Pages;

[Route("/documents/identity-cards/design")]
public partial class IdentityCardDesign
{
    /// <summary>
    /// Built once as a static field, so every instance of the page shares this sample record.
    /// </summary>
    private static readonly IdentityCardStudentResponse SampleStudent = new(
        0,
        "STD-0001",
        "Maya Rowe",
        "17",
        "Main Campus",
        "Grade 9",
        "A",
        new DateTime(2012, 4, 18),
        "B+",
        "Female",
        "Daniel Rowe",
        "555-0100",
        "STD-0001",
        null,
        null);

    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;

    private IReadOnlyCollection<IdentityCardTemplateResponse> templates = Array.Empty<IdentityCardTemplateResponse>();
    /// <summary>
    /// Zero means no saved template is selected, and SaveAsync then sends a null id.
    /// </summary>
    private long selectedTemplateId;
    private string templateName = "Classic Campus";
    private string layoutKey = "classic";
    private string accentColor = "#147d64";
    private string cardTitle = "Student Identity Card";
    private string footerText = "If found, return to the school office.";
    private string backInstructions = "";
    /// <summary>
    /// Computed when the component is constructed, from the local date: a page created in 2025
    /// defaults to 30 June 2026.
    /// </summary>
    private DateOnly? validUntil = new(DateTime.Today.Year + 1, 6, 30);
    private bool showPhoto = true;
    private bool showBloodGroup = true;
    private bool showBarcode = true;
    private bool showParentName = true;
    private bool showEmergencyPhone = true;
    private bool showValidity = true;
    private bool showBack = true;
    private bool isDefault = true;
    private string schoolName = "School Management System";
    private string logoUrl = "";
    private string? statusMessage;
    private bool isSaving;
    private bool initialized;
    /// <summary>
    /// Set in the finally block, so it becomes true even when initialization throws.
    /// </summary>
    private bool sessionChecked;

    /// <summary>
    /// Both checks must pass; a missing session hands null roles to the route check.
    /// </summary>
    private bool HasAccess => ApiClient.IsAuthenticated
        && RoleAccessMatrix.CanAccessRoute("/documents/identity-cards/design", ApiClient.Session?.Roles, null);

    /// <summary>
    /// Rebuilt on every read, so the preview shows unsaved edits. The date becomes midnight of that
    /// day, and the final argument is fixed at true.
    /// </summary>
    private IdentityCardTemplateResponse PreviewTemplate => new(
        selectedTemplateId,
        templateName,
        layoutKey,
        accentColor,
        cardTitle,
        footerText,
        backInstructions,
        validUntil?.ToDateTime(TimeOnly.MinValue),
        showPhoto,
        showBloodGroup,
        showBarcode,
        showParentName,
        showEmergencyPhone,
        showValidity,
        showBack,
        isDefault,
        true);

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Initialization runs at most once per component instance.
        if (!firstRender || initialized)
        {
            return;
        }

        initialized = true;
        try
        {
            // Must complete before HasAccess is read, because HasAccess depends on the client's
            // session.
            await ApiClient.InitializeAsync();
            if (HasAccess)
            {
                var branding = await ApiClient.GetSchoolBrandingAsync();
                schoolName = branding.SchoolName;
                logoUrl = branding.LogoUrl;
                await LoadTemplatesAsync();
            }
        }
        catch (Exception ex)
        {
            // A blank exception message falls back to the generic text.
            statusMessage = string.IsNullOrWhiteSpace(ex.Message) ? "The identity card designer could not be loaded." : ex.Message;
        }
        finally
        {
            sessionChecked = true;
            // A render is requested explicitly so the page shows the loaded data or the error.
            StateHasChanged();
        }
    }

    private async Task LoadTemplatesAsync()
    {
        templates = await ApiClient.GetIdentityCardTemplatesAsync();
        // The current id is kept if it is still in the list, otherwise the default template,
        // otherwise the first. After a delete sets the id to 0, the default is picked. An empty
        // list leaves the fields unchanged.
        var selected = templates.FirstOrDefault(item => item.TemplateId == selectedTemplateId)
            ?? templates.FirstOrDefault(item => item.IsDefault)
            ?? templates.FirstOrDefault();
        if (selected is not null)
        {
            selectedTemplateId = selected.TemplateId;
            ApplyTemplate(selected);
        }
    }

    private void ApplySelectedTemplate()
    {
        // With no match, such as id 0, only the name, default flag and status are reset. The other
        // fields keep their values, so a new template starts from the current design.
        var selected = templates.FirstOrDefault(item => item.TemplateId == selectedTemplateId);
        if (selected is null)
        {
            ResetNew();
            return;
        }

        ApplyTemplate(selected);
    }

    private void ApplyTemplate(IdentityCardTemplateResponse template)
    {
        templateName = template.TemplateName;
        layoutKey = template.LayoutKey;
        accentColor = template.AccentColor;
        cardTitle = template.CardTitle;
        footerText = template.FooterText;
        backInstructions = template.BackInstructions;
        validUntil = template.ValidUntil.HasValue ? DateOnly.FromDateTime(template.ValidUntil.Value) : null;
        showPhoto = template.ShowPhoto;
        showBloodGroup = template.ShowBloodGroup;
        showBarcode = template.ShowBarcode;
        showParentName = template.ShowParentName;
        showEmergencyPhone = template.ShowEmergencyPhone;
        showValidity = template.ShowValidity;
        showBack = template.ShowBack;
        isDefault = template.IsDefault;
    }

    private void ResetNew()
    {
        selectedTemplateId = 0;
        templateName = "New student card";
        // A new template is marked default only when no templates exist yet.
        isDefault = templates.Count == 0;
        statusMessage = null;
    }

    private async Task SaveAsync()
    {
        isSaving = true;
        statusMessage = null;
        var result = await ApiClient.SaveIdentityCardTemplateAsync(new SaveIdentityCardTemplateRequest(
            selectedTemplateId <= 0 ? null : selectedTemplateId,
            templateName,
            layoutKey,
            accentColor,
            cardTitle,
            footerText,
            backInstructions,
            validUntil?.ToDateTime(TimeOnly.MinValue),
            showPhoto,
            showBloodGroup,
            showBarcode,
            showParentName,
            showEmergencyPhone,
            showValidity,
            showBack,
            isDefault));
        isSaving = false;
        if (result.Template is null)
        {
            statusMessage = result.Error ?? "The template could not be saved.";
            return;
        }

        // The server's id is adopted so the reload reselects the template just saved.
        selectedTemplateId = result.Template.TemplateId;
        statusMessage = "Identity card template saved.";
        await LoadTemplatesAsync();
    }

    private async Task DeleteAsync()
    {
        if (selectedTemplateId <= 0)
        {
            return;
        }

        var (success, message) = await ApiClient.DeleteIdentityCardTemplateAsync(selectedTemplateId);
        // On failure the server's message is shown and the selection is kept.
        statusMessage = success ? "Template deleted." : message;
        if (!success)
        {
            return;
        }

        selectedTemplateId = 0;
        await LoadTemplatesAsync();
    }
}
