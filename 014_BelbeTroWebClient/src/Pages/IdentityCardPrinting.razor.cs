/*
 * Lets a user with access to the identity-card route pick a card template and filters, preview the
 * matching students, choose which ones to print, and print card fronts or backs. On first render
 * it initializes the API client and checks access, then loads branding, templates, campuses,
 * grades and sections at the same time. The campus, grade, section and search fields feed
 * LoadPreviewAsync, which replaces the student list and selects every loaded student. The
 * selection set drives CanPrint and SelectedStudents. PrintAsync switches the page into print
 * mode, renders it, and hands off to a JavaScript print helper.
 */
using BelbeTro.Web.Client.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace BelbeTro.Web.Client.Pages;

[Route("/documents/identity-cards")]
public partial class IdentityCardPrinting: ComponentBase{
    [Inject]
    private IJSRuntime Js{ get; set; } = null!;

    [Inject]
    private BelbeTroApiClient ApiClient{ get; set; } = null!;

    private IReadOnlyCollection<IdentityCardTemplateResponse> templates = [];

    private IReadOnlyCollection<MasterDataOptionResponse> campuses = [];

    private IReadOnlyCollection<MasterDataOptionResponse> grades = [];

    private IReadOnlyCollection<SectionOptionResponse> sections = [];

    private readonly List<IdentityCardStudentResponse> students = [];

    /// <summary>
    /// A set, so adding the same id twice has no effect. ToggleAll compares its count to the
    /// student count, which only works while every id in it belongs to a loaded student.
    /// </summary>
    private readonly HashSet<long> selectedIds = [];

    private long templateId;

    /// <summary>
    /// Zero means no campus is chosen. The same holds for gradeId and sectionId, and
    /// LoadPreviewAsync sends any value of zero or below as null.
    /// </summary>
    private long campusId;

    private long gradeId;

    private long sectionId;

    private string search = "";

    private string schoolName = "School Management System";

    private string? logoUrl;

    private string? statusMessage;

    private bool isBusy;

    private bool isPrintMode;

    private bool printBacks;

    private bool hasPreviewed;

    private bool initialized;

    private bool sessionChecked;

    private bool HasAccess =>
        ApiClient.IsAuthenticated && RoleAccessMatrix.CanAccessRoute("/documents/identity-cards",
            ApiClient.Session?.Roles);

    private bool CanPrint => SelectedTemplate is not null && selectedIds.Count > 0 && !isBusy;

    private IdentityCardTemplateResponse? SelectedTemplate =>
        templates.FirstOrDefault(item => item.TemplateId == templateId);

    private IEnumerable<IdentityCardStudentResponse> SelectedStudents =>
        students.Where(item => selectedIds.Contains(item.StudentId));

    /// <summary>
    /// A zero campus or grade leaves that part unfiltered. For example, campusId 3 with gradeId 0
    /// gives every section on campus 3, sorted by name.
    /// </summary>
    private IReadOnlyCollection<SectionOptionResponse> FilteredSections =>
        sections.Where(section => (campusId == 0 || section.CampusId == campusId) &&
                                  (gradeId == 0 || section.GradeLevelId == gradeId))
            .OrderBy(section => section.Name).ToArray();

    protected override async Task OnAfterRenderAsync(bool firstRender){
        // The initialized flag makes the loading run only once. The StateHasChanged call in
        // finally is needed because Blazor does not re-render on its own after OnAfterRenderAsync.
        if (firstRender && !initialized){
            initialized = true;

            try{
                await ApiClient.InitializeAsync();

                // Returning here still runs finally, so sessionChecked is set and the page
                // re-renders without loading data.
                if (!HasAccess){
                    return;
                }

                var brandingTask = ApiClient.GetSchoolBrandingAsync();
                var templatesTask = ApiClient.GetIdentityCardTemplatesAsync();
                var campusesTask = ApiClient.GetCampusOptionsAsync();
                var gradesTask = ApiClient.GetGradeOptionsAsync();
                var sectionsTask = ApiClient.GetCascadingSectionOptionsAsync();
                // All five requests run at once. The awaits below only unwrap finished results,
                // and any failure reaches catch, which shows its message.
                await Task.WhenAll(brandingTask, templatesTask, campusesTask, gradesTask, sectionsTask);
                var branding = await brandingTask;
                schoolName = branding.SchoolName;
                logoUrl = branding.LogoUrl;
                templates = await templatesTask;
                campuses = await campusesTask ?? [];
                grades = await gradesTask ?? [];
                sections = await sectionsTask ?? [];
                // Uses the default template if one is marked, otherwise the first template. If
                // there are none it uses 0, and LoadPreviewAsync then refuses to load.
                templateId = templates.FirstOrDefault(item => item.IsDefault)?.TemplateId ?? templates.FirstOrDefault()?.TemplateId ?? 0;
            } catch (Exception ex){
                statusMessage = string.IsNullOrWhiteSpace(ex.Message) ? "Identity cards could not be loaded." : ex.Message;
            } finally{
                sessionChecked = true;
                StateHasChanged();
            }
        }
    }

    private void ClearPreview(){
        students.Clear();
        selectedIds.Clear();
        hasPreviewed = false;
        statusMessage = null;
    }

    private void OnTemplateChanged() => statusMessage = null;

    private async Task LoadPreviewAsync(){
        if (templateId <= 0){
            statusMessage = "Choose an identity card template first.";
            return;
        }

        isBusy = true;
        statusMessage = null;
        try{
            var loaded = await ApiClient.GetIdentityCardStudentsAsync(campusId <= 0 ? null : campusId,
                gradeId <= 0 ? null : gradeId, sectionId <= 0 ? null : sectionId,
                string.IsNullOrWhiteSpace(search) ? null : search, 80);
            students.Clear();
            students.AddRange(loaded);
            // Every loaded student starts out selected, so printing right after a preview covers
            // all of them.
            selectedIds.Clear();
            foreach (var student in students){
                selectedIds.Add(student.StudentId);
            }

            hasPreviewed = true;
            statusMessage = students.Count == 0 ? "No enrolled students match these filters." : $"{students.Count} card(s) ready to print.";
        } catch (Exception ex){
            statusMessage = string.IsNullOrWhiteSpace(ex.Message) ? "Student cards could not be loaded." : ex.Message;
        } finally{
            isBusy = false;
        }
    }

    private void Toggle(long studentId, bool selected){
        if (selected){
            selectedIds.Add(studentId);
            return;
        }

        selectedIds.Remove(studentId);
    }

    private void ToggleAll(){
        // Clears the selection only when every student is selected. For example, with 5 students
        // and 3 selected, it selects all 5.
        if (selectedIds.Count == students.Count){
            selectedIds.Clear();
            return;
        }

        foreach (var student in students){
            selectedIds.Add(student.StudentId);
        }
    }

    private async Task PrintAsync(bool backs){
        if (!CanPrint){
            return;
        }

        // The flags and StateHasChanged render the markup in print mode. The short delay gives
        // that render time to finish before the JavaScript helper is called with the print-mode
        // selector. The flags are reset after the helper returns.
        printBacks = backs;
        isPrintMode = true;
        StateHasChanged();
        await Task.Delay(50);
        await Js.InvokeVoidAsync("belbeTroPrint.whenImagesReady", ".id-print.print-mode");
        isPrintMode = false;
        printBacks = false;
    }
}
