/*
 * Renders the fee reports page as a hand-built Blazor render tree. It shows a searchable catalog
 * of report definitions grouped by category, the sheet of the last report run, and a modal
 * parameter dialog for whichever report is selected. Clicking a catalog item calls OpenParameters,
 * the dialog's fields write back into the component's parameter fields, and the Run button calls
 * RunReportAsync; the result it leaves in result is drawn by RenderResult. Each helper numbers its
 * frames from zero inside its own region, so the sequence numbers stay fixed per source line,
 * which Blazor's diffing relies on.
 */
using System.Globalization;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages;

[Route("/fees/reports")]
public partial class FeeReports : ComponentBase
{
    /// <summary>
    /// Draws the page shell, then exactly one state branch (loading, signed out, no access, or the
    /// catalog with results), and finally the dialog as a sibling of main when a report is
    /// selected.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // PageTitle sets the browser document title; its text is passed as a ChildContent fragment
        // with its own sequence numbers.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Fee Reports")));
        builder.CloseComponent();

        builder.OpenElement(3, "main");
        builder.AddAttribute(4, "class", "reports-page");
        builder.OpenElement(5, "header");
        builder.AddAttribute(6, "class", "page-head screen-only");
        // AddMarkupContent inserts the string as raw HTML, so this block is for fixed text only
        // and must never be given data values.
        builder.AddMarkupContent(7, "<div><span>Fee Management</span><h1>Fee Reports</h1></div>");
        builder.OpenComponent<NavLink>(8);
        builder.AddComponentParameter(9, "class", "page-action");
        builder.AddComponentParameter(10, "href", "/fees");
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(link => link.AddMarkupContent(12, "<i class=\"bi bi-arrow-left\" aria-hidden=\"true\"></i> Fee dashboard")));
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenComponent<FinanceModuleTabs>(13);
        builder.CloseComponent();

        // The checks run in order, so the loading spinner wins over the sign-in and access
        // messages, and the catalog and results appear only when loading is finished, IsReady is
        // true and HasAccess is true.
        if (isLoading)
        {
            builder.AddMarkupContent(14, "<section class=\"state-panel screen-only\"><span class=\"spinner\"></span> Loading fee reporting data...</section>");
        }
        else if (!IsReady)
        {
            builder.AddMarkupContent(15, "<section class=\"state-panel screen-only\">Sign in from Home to use Fee Reports.</section>");
        }
        else if (!HasAccess)
        {
            builder.AddMarkupContent(16, "<section class=\"state-panel screen-only\">You do not have access to Fee Reports.</section>");
        }
        else
        {
            // Each helper is wrapped in a region so its own zero-based sequence numbers cannot
            // clash with the numbers used in this method.
            builder.OpenRegion(17);
            RenderCatalog(builder);
            builder.CloseRegion();

            builder.OpenRegion(18);
            RenderResult(builder);
            builder.CloseRegion();
        }
        builder.CloseElement();

        // The dialog is placed after main closes and depends only on selectedReport, not on the
        // loading or access branch above.
        if (selectedReport is not null)
        {
            builder.OpenRegion(19);
            RenderParameterDialog(builder, selectedReport);
            builder.CloseRegion();
        }
    }

    /// <summary>
    /// Renders the search box and the grouped report buttons from FilteredReports, with a message
    /// in place of the list when nothing matches.
    /// </summary>
    private void RenderCatalog(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "catalog-head screen-only");
        builder.OpenElement(2, "div");
        builder.AddMarkupContent(3, "<span>Report catalog</span><h2>Choose a fee report</h2>");
        builder.OpenElement(4, "p");
        // Reports.Count is the size of the whole catalog, so this number stays the same while the
        // search filters the list below.
        builder.AddContent(5, Reports.Count);
        builder.AddContent(6, " reports with guided parameters and list-of-value controls.");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(7, "label");
        builder.AddMarkupContent(8, "<i class=\"bi bi-search\"></i>");
        builder.OpenElement(9, "input");
        builder.AddAttribute(10, "placeholder", "Search reports");
        builder.AddAttribute(11, "value", BindConverter.FormatValue(searchText));
        // The binder assigns searchText on every keystroke through oninput, so the catalog
        // regroups as the user types rather than after the field loses focus.
        builder.AddAttribute(12, "oninput", EventCallback.Factory.CreateBinder(this, value => searchText = value, searchText));
        // Marks value as changed by the browser, so the renderer keeps the input in step with
        // searchText without resetting what the user typed.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(13, "section");
        builder.AddAttribute(14, "class", "report-catalog screen-only");
        // GroupBy keeps categories in the order they first appear in FilteredReports and keeps
        // report order inside each group; for example, reports in categories A, B, A produce group
        // A with two items followed by group B.
        foreach (var group in FilteredReports.GroupBy(report => report.Category))
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "report-group");
            builder.OpenElement(17, "header");
            builder.OpenElement(18, "span");
            builder.AddContent(19, group.Key);
            builder.CloseElement();
            builder.OpenElement(20, "small");
            // Count() walks the group again; it gives the number shown in that category's header,
            // such as "3 reports".
            builder.AddContent(21, group.Count());
            builder.AddContent(22, " reports");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "report-list");
            foreach (var definition in group)
            {
                builder.OpenElement(25, "button");
                builder.AddAttribute(26, "class", "report-item");
                // The lambda captures this iteration's definition, so each button opens the
                // parameters for its own report.
                builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenParameters(definition)));
                builder.OpenElement(28, "i");
                builder.AddAttribute(29, "class", "bi " + definition.Icon);
                builder.CloseElement();
                builder.OpenElement(30, "span");
                builder.OpenElement(31, "strong");
                builder.AddContent(32, definition.Name);
                builder.CloseElement();
                builder.OpenElement(33, "small");
                builder.AddContent(34, definition.Description);
                builder.CloseElement();
                builder.OpenElement(35, "em");
                // ParameterSummary supplies a short text describing the report's parameters, shown
                // under the description.
                builder.AddContent(36, ParameterSummary(definition));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(37, "<i class=\"bi bi-chevron-right\"></i>");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // FilteredReports is enumerated again here, after the empty catalog section has been
        // written, so the message follows that section.
        if (!FilteredReports.Any())
        {
            builder.AddMarkupContent(38, "<section class=\"state-panel screen-only\">No reports match your search.</section>");
        }
    }

    /// <summary>
    /// Renders nothing until a report has been run; after that it draws the action bar and the
    /// report-sheet article, which, unlike the surrounding controls, carries no screen-only class.
    /// </summary>
    private void RenderResult(RenderTreeBuilder builder)
    {
        if (result is null) return;

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "report-actions screen-only");
        builder.OpenElement(2, "div");
        builder.OpenElement(3, "strong");
        builder.AddContent(4, result.Definition.Name);
        builder.CloseElement();
        builder.OpenElement(5, "span");
        builder.AddContent(6, result.Rows.Count);
        builder.AddContent(7, " rows generated");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "action-buttons");
        builder.OpenElement(10, "button");
        builder.AddAttribute(11, "class", "excel");
        // Export and print hand off to ExportToExcelAsync and PrintAsync; neither button is
        // disabled while one of them is running.
        builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportToExcelAsync));
        builder.AddMarkupContent(13, "<i class=\"bi bi-file-earmark-excel\"></i> Export to Excel");
        builder.CloseElement();
        builder.OpenElement(14, "button");
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrintAsync));
        builder.AddMarkupContent(16, "<i class=\"bi bi-printer\"></i> Print report");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(17, "article");
        builder.AddAttribute(18, "class", "report-sheet");
        builder.OpenElement(19, "header");
        builder.AddAttribute(20, "class", "document-head");
        builder.OpenComponent<SchoolBrand>(21);
        builder.AddComponentParameter(22, "Class", "document");
        builder.AddComponentParameter(23, "Subtitle", "Fee Management Reports");
        builder.CloseComponent();
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "report-title");
        builder.AddMarkupContent(26, "<span>Fee Management</span>");
        builder.OpenElement(27, "h1");
        builder.AddContent(28, result.Definition.Name);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "run-meta");
        builder.OpenElement(31, "span");
        builder.AddContent(32, "Run date");
        builder.OpenElement(33, "strong");
        // No culture is passed, so the date is formatted with the current culture; a RunAt of 5
        // March gives something like "05 Mar 2025" under an English culture.
        builder.AddContent(34, result.RunAt.ToString("dd MMM yyyy"));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(35, "span");
        builder.AddContent(36, "Run time");
        builder.OpenElement(37, "strong");
        // hh is the 12-hour clock and tt the culture's AM/PM designator, so 14:05 shows as "02:05
        // PM" under an English culture.
        builder.AddContent(38, result.RunAt.ToString("hh:mm tt"));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(39, "span");
        builder.AddContent(40, "Run by");
        builder.OpenElement(41, "strong");
        builder.AddContent(42, RunBy);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(43, "section");
        builder.AddAttribute(44, "class", "parameter-summary");
        // The summary is read from result.Parameters as label and value pairs, not from the
        // dialog's fields.
        foreach (var parameter in result.Parameters)
        {
            builder.OpenElement(45, "div");
            builder.OpenElement(46, "span");
            builder.AddContent(47, parameter.Label);
            builder.CloseElement();
            builder.OpenElement(48, "strong");
            builder.AddContent(49, parameter.Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // With zero rows, a message replaces the whole table, headers included.
        if (result.Rows.Count == 0)
        {
            builder.AddMarkupContent(50, "<div class=\"empty-report\">No fee records matched the selected parameters.</div>");
        }
        else
        {
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "report-table-wrap");
            builder.OpenElement(53, "table");
            builder.OpenElement(54, "thead");
            builder.OpenElement(55, "tr");
            // Headers come from the definition's Columns and cells from each row's Cells, both in
            // list order; nothing here checks that a row has as many cells as there are columns.
            foreach (var column in result.Definition.Columns)
            {
                builder.OpenElement(56, "th");
                builder.AddContent(57, column);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(58, "tbody");
            foreach (var row in result.Rows)
            {
                builder.OpenElement(59, "tr");
                foreach (var cell in row.Cells)
                {
                    builder.OpenElement(60, "td");
                    // A null attribute value makes Blazor leave the class attribute out, so only
                    // numeric cells get the numeric class.
                    builder.AddAttribute(61, "class", cell.IsNumeric ? "numeric" : null);
                    builder.AddContent(62, cell.Value);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(63, "footer");
        builder.AddMarkupContent(64, "<span>Generated from authorized BelbeTros365 finance records</span>");
        builder.OpenElement(65, "span");
        // SourceNote is rendered as text content, so it is encoded rather than treated as markup.
        builder.AddContent(66, result.SourceNote);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the modal for one report: header, hint, a grid with only the fields the report uses,
    /// an optional error line, and the Cancel and Run buttons.
    /// </summary>
    private void RenderParameterDialog(RenderTreeBuilder builder, ReportDefinition report)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "modal-backdrop screen-only");
        // A click on the backdrop outside the dialog closes it through CloseParameters.
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseParameters));
        builder.OpenElement(3, "section");
        builder.AddAttribute(4, "class", "parameter-dialog");
        builder.AddAttribute(5, "role", "dialog");
        builder.AddAttribute(6, "aria-modal", "true");
        // aria-labelledby points at the h2 id set below, so screen readers announce the report
        // name as the dialog title.
        builder.AddAttribute(7, "aria-labelledby", "fee-report-dialog-title");
        // Stops clicks inside the dialog from bubbling to the backdrop; without this, any click in
        // a field would also close the dialog.
        builder.AddEventStopPropagationAttribute(8, "onclick", true);

        builder.OpenElement(9, "header");
        builder.OpenElement(10, "div");
        builder.OpenElement(11, "span");
        builder.AddContent(12, report.Category);
        builder.CloseElement();
        builder.OpenElement(13, "h2");
        builder.AddAttribute(14, "id", "fee-report-dialog-title");
        builder.AddContent(15, report.Name);
        builder.CloseElement();
        builder.OpenElement(16, "p");
        builder.AddContent(17, report.Description);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(18, "button");
        builder.AddAttribute(19, "title", "Close");
        builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseParameters));
        builder.AddMarkupContent(21, "<i class=\"bi bi-x-lg\"></i>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "parameter-help");
        builder.AddMarkupContent(24, "<i class=\"bi bi-lightbulb\"></i>");
        builder.OpenElement(25, "span");
        builder.AddMarkupContent(26, "<strong>Report hint</strong>");
        builder.AddContent(27, report.Hint);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "parameter-grid");
        // Each field appears only when Uses reports that kind for the selected report, and each
        // call gets its own fixed outer sequence number from 30 to 41, so hidden fields do not
        // shift the numbers of the others.
        if (Uses(ParameterKind.Year))
        {
            // The required flag only adds the asterisk to the label; the select still offers the
            // value 0 under the "Select academic year" text.
            RenderLovField(builder, 30, "Academic year", true, academicYearId, value => academicYearId = value, false,
                "Select academic year", YearOptions, "Values come from invoicing and fee structures.");
        }
        if (Uses(ParameterKind.Campus))
        {
            RenderLovField(builder, 31, "Campus", false, campusId, value => campusId = value, false,
                "All campuses", CampusOptions, "Restrict results to one campus.");
        }
        if (Uses(ParameterKind.Grade))
        {
            // Picking a grade also resets sectionId to 0, so a section chosen for the previous
            // grade is dropped and the section list shows its "All sections" choice.
            RenderLovField(builder, 32, "Grade", false, gradeLevelId, value => { gradeLevelId = value; sectionId = 0; }, false,
                "All grades", GradeOptions, "Grade values follow the selected campus.");
        }
        if (Uses(ParameterKind.Section))
        {
            // The section select is disabled while no grade is chosen, that is while gradeLevelId
            // is 0 or below.
            RenderLovField(builder, 33, "Section", false, sectionId, value => sectionId = value, gradeLevelId <= 0,
                "All sections", SectionOptions, "Select a grade first for section values.");
        }
        if (Uses(ParameterKind.FeeHead))
        {
            RenderLovField(builder, 34, "Fee head", false, feeHeadId, value => feeHeadId = value, false,
                "All fee heads", FeeHeadOptions, "Configured fee-head list of values.");
        }
        if (Uses(ParameterKind.Status))
        {
            // Status and payment mode are keyed by their text, so they use the string variant,
            // where the empty value means all.
            RenderTextLovField(builder, 35, "Status", status, value => status = value,
                "All statuses", StatusOptions, "Invoice or payment workflow state.");
        }
        if (Uses(ParameterKind.PaymentMode))
        {
            RenderTextLovField(builder, 36, "Payment mode", paymentMode, value => paymentMode = value,
                "All modes", PaymentModeOptions, "Modes come from recorded receipts.");
        }
        if (Uses(ParameterKind.Batch))
        {
            RenderLovField(builder, 37, "Invoice batch", false, batchId, value => batchId = value, false,
                "All batches", BatchOptions, "Monthly billing batch list of values.");
        }
        if (Uses(ParameterKind.Student))
        {
            RenderLovField(builder, 38, "Student", false, studentId, value => studentId = value, false,
                "All students", StudentOptions, "Student code and name are shown together.");
        }
        if (Uses(ParameterKind.Family))
        {
            RenderLovField(builder, 39, "Family account", false, familyId, value => familyId = value, false,
                "All families", FamilyOptions, "Family account code and parent name.");
        }
        // Both dates are shown together whenever the report uses a date range.
        if (Uses(ParameterKind.DateRange))
        {
            RenderDateField(builder, 40, "From date", fromDate, value => fromDate = value, "Inclusive transaction start date.");
            RenderDateField(builder, 41, "To date", toDate, value => toDate = value, "Inclusive transaction end date.");
        }
        if (Uses(ParameterKind.Threshold))
        {
            builder.OpenElement(42, "label");
            builder.AddContent(43, "Threshold / top N");
            builder.OpenElement(44, "input");
            builder.AddAttribute(45, "type", "number");
            // min and max are HTML constraints enforced by the browser; the binder below assigns
            // the parsed number without checking that range.
            builder.AddAttribute(46, "min", "1");
            builder.AddAttribute(47, "max", "1000000");
            builder.AddAttribute(48, "value", BindConverter.FormatValue(threshold, CultureInfo.InvariantCulture));
            // Bound on change rather than on input and parsed with the invariant culture, so the
            // value in threshold follows the browser's culture-neutral number format.
            builder.AddAttribute(49, "onchange", EventCallback.Factory.CreateBinder(this, value => threshold = value, threshold, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(50, "<small>Controls aging days, amount limit, percentage, or row count.</small>");
            builder.CloseElement();
        }
        builder.CloseElement();

        // The error line appears only when parameterError holds visible text; null, empty or
        // whitespace hide it.
        if (!string.IsNullOrWhiteSpace(parameterError))
        {
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "parameter-error");
            builder.AddMarkupContent(53, "<i class=\"bi bi-exclamation-circle\"></i>");
            builder.AddContent(54, parameterError);
            builder.CloseElement();
        }

        builder.OpenElement(55, "footer");
        builder.OpenElement(56, "button");
        builder.AddAttribute(57, "class", "cancel");
        builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseParameters));
        builder.AddContent(59, "Cancel");
        builder.CloseElement();
        builder.OpenElement(60, "button");
        builder.AddAttribute(61, "class", "run");
        builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RunReportAsync));
        // A true value renders the disabled attribute and false leaves it out, so the Run button
        // cannot be clicked again while isRunning is set.
        builder.AddAttribute(63, "disabled", isRunning);
        if (isRunning)
        {
            builder.AddMarkupContent(64, "<span class=\"spinner\"></span>");
        }
        else
        {
            builder.AddMarkupContent(65, "<i class=\"bi bi-play-fill\"></i>");
        }
        // The label and the icon chosen above both follow isRunning, so the button reads
        // "Running..." with a spinner during a run.
        builder.AddContent(66, isRunning ? "Running..." : "Run report");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders one labelled select of numeric list-of-value options inside its own region, so its
    /// zero-based inner sequence numbers are independent of the caller's. The first option has
    /// value 0 and shows allText, which is how a field with value 0 displays as "All ...". The
    /// binder parses the chosen option's value as a long and passes it to setter; choosing an
    /// option whose Id is 12 calls setter(12). Because value is set after the options are added,
    /// the browser selects the option whose value matches.
    /// </summary>
    private void RenderLovField(RenderTreeBuilder builder, int sequence, string label, bool required, long value, Action<long> setter,
        bool disabled, string allText, IEnumerable<LovOption> options, string hint)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        // A trailing space is added only when the asterisk follows, so "Academic year" renders as
        // "Academic year *".
        builder.AddContent(1, required ? label + " " : label);
        if (required)
        {
            builder.AddMarkupContent(2, "<span class=\"required\">*</span>");
        }
        builder.OpenElement(3, "select");
        builder.AddAttribute(4, "disabled", disabled);
        builder.AddAttribute(5, "value", BindConverter.FormatValue(value));
        builder.AddAttribute(6, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(7, "option");
        builder.AddAttribute(8, "value", "0");
        builder.AddContent(9, allText);
        builder.CloseElement();
        foreach (var option in options)
        {
            builder.OpenElement(10, "option");
            builder.AddAttribute(11, "value", option.Id);
            builder.AddContent(12, option.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement(13, "small");
        builder.AddContent(14, hint);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Same layout as RenderLovField for string options: each option's text is also its value, and
    /// the first option has an empty value and shows allText.
    /// </summary>
    private void RenderTextLovField(RenderTreeBuilder builder, int sequence, string label, string? value, Action<string?> setter,
        string allText, IEnumerable<string> options, string hint)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddContent(1, label);
        builder.OpenElement(2, "select");
        builder.AddAttribute(3, "value", BindConverter.FormatValue(value));
        builder.AddAttribute(4, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(5, "option");
        builder.AddAttribute(6, "value", string.Empty);
        builder.AddContent(7, allText);
        builder.CloseElement();
        foreach (var option in options)
        {
            builder.OpenElement(8, "option");
            builder.AddAttribute(9, "value", option);
            builder.AddContent(10, option);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement(11, "small");
        builder.AddContent(12, hint);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a date input bound through the yyyy-MM-dd pattern, which is the value format an HTML
    /// date input uses, with the invariant culture so the parsing does not depend on the user's
    /// locale; a picked 2 March writes "2025-03-02" and the binder turns it back into the matching
    /// DateOnly.
    /// </summary>
    private void RenderDateField(RenderTreeBuilder builder, int sequence, string label, DateOnly value, Action<DateOnly> setter, string hint)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddContent(1, label);
        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "type", "date");
        builder.AddAttribute(4, "value", BindConverter.FormatValue(value, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, setter, value, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.OpenElement(6, "small");
        builder.AddContent(7, hint);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }
}
