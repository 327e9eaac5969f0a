/*
 * Renders the exam module's tab strip. The tabs depend on whether the session's roles mark the
 * user as examiner-only. Such a user sees just the marks-entry tab, and everyone else sees the
 * full exam workflow with marks entry in the middle.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BelbeTro.Web.Client;

public class ExamModuleTabs : ComponentBase
{
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// True only when the roles include "Examiner" and none of "SuperAdmin", "Admin" or "Teacher".
    /// An Examiner who is also a Teacher therefore gets the full list.
    /// </summary>
    private bool IsExaminerOnly =>
        RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, "Examiner") &&
        !RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, "SuperAdmin", "Admin", "Teacher");

    private IReadOnlyList<ModuleTabItem> Items
    {
        get
        {
            // Rebuilt on each read, so role changes show up on the next render. A non-examiner
            // gets ten tabs, with "Marks Entry" seventh.
            var items = new List<ModuleTabItem>();
            if (!IsExaminerOnly)
            {
                items.Add(new("/exams/entry", "Exam Setup", "bi-gear"));
                items.Add(new("/exams/grading", "Marks Grading", "bi-percent"));
                items.Add(new("/exams/manage/schedule", "Datesheet", "bi-calendar-week"));
                items.Add(new("/exams/manage/seating", "Halls & Seating", "bi-grid-3x3"));
                items.Add(new("/exams/manage/admit-cards", "Admit Cards", "bi-person-vcard"));
                items.Add(new("/exams/subject-eligibility", "Eligibility", "bi-check2-square"));
            }

            // The only tab shown to examiner-only users.
            items.Add(new("/exams/manage/marks", "Marks Entry", "bi-pencil-square"));
            if (!IsExaminerOnly)
            {
                items.Add(new("/exams/manage/results", "Results & Analytics", "bi-graph-up"));
                items.Add(new("/exams/result-cards", "Result Cards", "bi-file-earmark-text"));
                items.Add(new("/exams/reports", "Reports", "bi-file-earmark-bar-graph"));
            }
            return items;
        }
    }

    /// <summary>
    /// The label, icon and module id are fixed here. Only Items varies with the session.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleTabStrip>(0);
        builder.AddComponentParameter(1, "ModuleLabel", "Exams");
        builder.AddComponentParameter(2, "ModuleIcon", "bi-clipboard2-check");
        builder.AddComponentParameter(3, "AriaLabel", "Exam module navigation");
        builder.AddComponentParameter(4, "ProductModuleId", "exams");
        builder.AddComponentParameter(5, "Items", Items);
        builder.CloseComponent();
    }
}
