/*
 * Builds the timetable reports page as a render tree: a header and module tabs, then a status
 * message or a searchable catalog of report definitions grouped by category. Once a report has
 * produced a result, it also shows an action bar and a report sheet. Choosing a catalog item calls
 * OpenParameters, and whenever selectedReport is non-null a modal parameter dialog is drawn over
 * the page, its selects writing straight into the page's filter fields through binders. The
 * dialog's Run button calls RunReportAsync, and the sheet reads everything it shows from result.
 * The catalog, dialog and sheet share state only through fields such as searchText,
 * selectedReport, result, isRunning and parameterError.
 */
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Text.Json;

namespace BelbeTro.Web.Client.Pages;

public partial class TimetableReports : ComponentBase
{
    /// <summary>
    /// Scope attribute placed on every element so the page's scoped stylesheet matches it; the same
    /// literal is also written inline inside every markup string below, so both places must change
    /// together.
    /// </summary>
    private const string ScopeId = "b-1fbpdvztmo";

    /// <summary>
    /// Every builder call takes a literal sequence number fixed to its place in this method, and
    /// loop bodies reuse the same numbers on each pass. The renderer diffs one render against the
    /// next by these numbers, so they must stay constant and rise with source position, never
    /// computed at runtime. Each Open call must pair with exactly one Close; a single missing Close
    /// moves every later element into the wrong parent.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The title text is written through the fragment's own builder, so its sequence number
        // belongs to that nested tree, not to this one.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Timetable Reports")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");
        builder.OpenElement(4, "main");
        builder.AddAttribute(5, "class", "reports-page");
        // Added with no value, the scope attribute renders as a bare attribute on the element.
        builder.AddAttribute(6, ScopeId);
        builder.OpenElement(7, "header");
        builder.AddAttribute(8, "class", "page-head screen-only");
        builder.AddAttribute(9, ScopeId);
        // Markup strings are inserted as raw HTML and bypass AddAttribute, which is why each tag
        // inside them repeats the scope attribute by hand.
        builder.AddMarkupContent(10, "<div b-1fbpdvztmo><span b-1fbpdvztmo>Timetable Module</span><h1 b-1fbpdvztmo>Timetable Reports</h1></div>\n        ");
        // NavLink forwards class and href to the anchor it renders and adds its active class when
        // the current address matches href.
        builder.OpenComponent<NavLink>(11);
        builder.AddComponentParameter(12, "class", "page-action");
        builder.AddComponentParameter(13, "href", "/timetable");
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(link => link.AddMarkupContent(15, "<i class=\"bi bi-arrow-left\" aria-hidden=\"true\" b-1fbpdvztmo></i> Timetable dashboard")));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(16, "\n\n    ");
        // The tabs sit outside the state branches below, so they render even while loading or when
        // access is denied.
        builder.OpenComponent<TimetableModuleTabs>(17);
        builder.CloseComponent();

        // The checks run in this order: loading, then sign-in readiness, then access. A user who
        // is not signed in therefore sees the sign-in message rather than the access message, and
        // nothing past the tabs renders until loading ends.
        if (isLoading)
        {
            builder.AddMarkupContent(18, "<section class=\"state-panel screen-only\" b-1fbpdvztmo><span class=\"spinner\" b-1fbpdvztmo></span> Loading timetable reporting data...</section>");
        }
        else if (!IsReady)
        {
            builder.AddMarkupContent(19, "<section class=\"state-panel screen-only\" b-1fbpdvztmo>Sign in from Home to use Timetable Reports.</section>");
        }
        else if (!HasAccess)
        {
            builder.AddMarkupContent(20, "<section class=\"state-panel screen-only\" b-1fbpdvztmo>You do not have access to Timetable Reports.</section>");
        }
        else
        {
            // The catalog, result and sheet render only when loading has finished, the page is
            // ready and access is granted.
            builder.OpenElement(21, "section");
            builder.AddAttribute(22, "class", "catalog-head screen-only");
            builder.AddAttribute(23, ScopeId);
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, ScopeId);
            builder.AddMarkupContent(26, "<span b-1fbpdvztmo>Report catalog</span>");
            builder.AddMarkupContent(27, "<h2 b-1fbpdvztmo>Choose a timetable report</h2>");
            builder.OpenElement(28, "p");
            builder.AddAttribute(29, ScopeId);
            // Reports.Count is the size of the whole catalog rather than the filtered list, so
            // this text does not change while searching; with twelve definitions it reads "12
            // reports with guided parameters…".
            builder.AddContent(30, Reports.Count);
            builder.AddContent(31, " reports with guided parameters and list-of-value controls.");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(32, "\n            ");
            builder.OpenElement(33, "label");
            builder.AddAttribute(34, ScopeId);
            builder.AddMarkupContent(35, "<i class=\"bi bi-search\" b-1fbpdvztmo></i>");
            builder.OpenElement(36, "input");
            builder.AddAttribute(37, "placeholder", "Search reports");
            builder.AddAttribute(38, "value", BindConverter.FormatValue(searchText));
            // Binding on oninput rather than onchange updates searchText on every keystroke. The
            // re-render after each one reads FilteredReports again, so the list narrows as the
            // user types.
            builder.AddAttribute(39, "oninput", EventCallback.Factory.CreateBinder(this, value => searchText = value, searchText));
            // Marks the handler just added as the one that updates value, so the renderer records
            // the browser's new value when it fires and a later diff does not reset the text being
            // typed; it has to follow that handler directly.
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(40, ScopeId);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(41, "section");
            builder.AddAttribute(42, "class", "report-catalog screen-only");
            builder.AddAttribute(43, ScopeId);
            // GroupBy keeps categories in the order their first report appears and keeps report
            // order inside each group. For example, reports in categories A, B, A yield group A
            // with two items, then group B. An empty filtered list renders no groups.
            foreach (var group in FilteredReports.GroupBy(report => report.Category))
            {
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "report-group");
                builder.AddAttribute(46, ScopeId);
                builder.OpenElement(47, "header");
                builder.AddAttribute(48, ScopeId);
                builder.OpenElement(49, "span");
                builder.AddAttribute(50, ScopeId);
                builder.AddContent(51, group.Key);
                builder.CloseElement();
                builder.OpenElement(52, "small");
                builder.AddAttribute(53, ScopeId);
                // Counts only the reports in this category that passed the search filter, not
                // every report in it.
                builder.AddContent(54, group.Count());
                builder.AddContent(55, " reports");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(56, "\n                    ");
                builder.OpenElement(57, "div");
                builder.AddAttribute(58, "class", "report-list");
                builder.AddAttribute(59, ScopeId);
                foreach (var definition in group)
                {
                    builder.OpenElement(60, "button");
                    builder.AddAttribute(61, "class", "report-item");
                    // The lambda captures the foreach variable, which is fresh on each pass, so
                    // every button opens its own definition rather than the last one. Passing this
                    // as receiver makes the page re-render after OpenParameters returns.
                    builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenParameters(definition)));
                    builder.AddAttribute(63, ScopeId);
                    builder.OpenElement(64, "i");
                    // The icon value is appended after the fixed "bi " prefix, so an Icon of
                    // bi-calendar gives the class list "bi bi-calendar".
                    builder.AddAttribute(65, "class", "bi " + definition.Icon);
                    builder.AddAttribute(66, "aria-hidden", "true");
                    builder.AddAttribute(67, ScopeId);
                    builder.CloseElement();
                    builder.AddMarkupContent(68, "\n                                ");
                    builder.OpenElement(69, "span");
                    builder.AddAttribute(70, ScopeId);
                    builder.OpenElement(71, "strong");
                    builder.AddAttribute(72, ScopeId);
                    builder.AddContent(73, definition.Name);
                    builder.CloseElement();
                    builder.OpenElement(74, "small");
                    builder.AddAttribute(75, ScopeId);
                    builder.AddContent(76, definition.Description);
                    builder.CloseElement();
                    builder.OpenElement(77, "em");
                    builder.AddAttribute(78, ScopeId);
                    // ParameterSummary derives a short text from the definition, shown under its
                    // description on each catalog button.
                    builder.AddContent(79, ParameterSummary(definition));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(80, "\n                                <i class=\"bi bi-chevron-right\" aria-hidden=\"true\" b-1fbpdvztmo></i>");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // FilteredReports is read again here. When the search matches nothing, the empty
            // catalog section above still renders and this message follows it.
            if (!FilteredReports.Any())
            {
                builder.AddMarkupContent(81, "<section class=\"state-panel screen-only\" b-1fbpdvztmo>No reports match your search.</section>");
            }

            // The result block depends only on result, not on selectedReport, so it stays on
            // screen while a parameter dialog is open.
            if (result != null)
            {
                builder.OpenElement(82, "section");
                builder.AddAttribute(83, "class", "report-actions screen-only");
                builder.AddAttribute(84, ScopeId);
                builder.OpenElement(85, "div");
                builder.AddAttribute(86, ScopeId);
                builder.OpenElement(87, "strong");
                builder.AddAttribute(88, ScopeId);
                builder.AddContent(89, result.Definition.Name);
                builder.CloseElement();
                builder.OpenElement(90, "span");
                builder.AddAttribute(91, ScopeId);
                // With no rows this reads "0 rows generated", and the sheet below shows its empty
                // message instead of a table.
                builder.AddContent(92, result.Rows.Count);
                builder.AddContent(93, " rows generated");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(94, "\n                ");
                builder.OpenElement(95, "div");
                builder.AddAttribute(96, "class", "action-buttons");
                builder.AddAttribute(97, ScopeId);
                builder.OpenElement(98, "button");
                builder.AddAttribute(99, "class", "excel");
                // Export and print handlers are passed as method groups; EventCallback awaits
                // their tasks and re-renders the page once they finish.
                builder.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportToExcelAsync));
                builder.AddAttribute(101, ScopeId);
                builder.AddMarkupContent(102, "<i class=\"bi bi-file-earmark-excel\" b-1fbpdvztmo></i> Export to Excel");
                builder.CloseElement();
                builder.OpenElement(103, "button");
                builder.AddAttribute(104, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrintAsync));
                builder.AddAttribute(105, ScopeId);
                builder.AddMarkupContent(106, "<i class=\"bi bi-printer\" b-1fbpdvztmo></i> Print report");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(107, "\n            ");

                // The sheet is the one block in the result area without the screen-only class that
                // the catalog, action bar, state panels and dialog carry.
                builder.OpenElement(108, "article");
                builder.AddAttribute(109, "class", "report-sheet");
                builder.AddAttribute(110, ScopeId);
                builder.OpenElement(111, "header");
                builder.AddAttribute(112, "class", "document-head");
                builder.AddAttribute(113, ScopeId);
                // The brand block is passed a "document" class and the module subtitle as
                // component parameters.
                builder.OpenComponent<SchoolBrand>(114);
                builder.AddComponentParameter(115, "Class", "document");
                builder.AddComponentParameter(116, "Subtitle", "Timetable Reports");
                builder.CloseComponent();
                builder.AddMarkupContent(117, "\n                    ");
                builder.OpenElement(118, "div");
                builder.AddAttribute(119, "class", "report-title");
                builder.AddAttribute(120, ScopeId);
                builder.AddMarkupContent(121, "<span b-1fbpdvztmo>Timetable Module</span>");
                builder.OpenElement(122, "h1");
                builder.AddAttribute(123, ScopeId);
                builder.AddContent(124, result.Definition.Name);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(125, "\n                    ");
                builder.OpenElement(126, "div");
                builder.AddAttribute(127, "class", "run-meta");
                builder.AddAttribute(128, ScopeId);
                builder.OpenElement(129, "span");
                builder.AddAttribute(130, ScopeId);
                builder.AddContent(131, "Run date");
                builder.OpenElement(132, "strong");
                builder.AddAttribute(133, ScopeId);
                // Formatted with the current culture as a two-digit day, abbreviated month name
                // and four-digit year.
                builder.AddContent(134, result.RunAt.ToString("dd MMM yyyy"));
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(135, "span");
                builder.AddAttribute(136, ScopeId);
                builder.AddContent(137, "Run time");
                builder.OpenElement(138, "strong");
                builder.AddAttribute(139, ScopeId);
                // "hh:mm tt" is a 12-hour clock with the culture's AM/PM designator, so a run at
                // 14:05 shows as "02:05 PM". In cultures whose designator is empty, the time has
                // no suffix.
                builder.AddContent(140, result.RunAt.ToString("hh:mm tt"));
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(141, "span");
                builder.AddAttribute(142, ScopeId);
                builder.AddContent(143, "Run by");
                builder.OpenElement(144, "strong");
                builder.AddAttribute(145, ScopeId);
                // RunBy supplies the name shown as the person who ran the report.
                builder.AddContent(146, RunBy);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(147, "\n                ");

                builder.OpenElement(148, "section");
                builder.AddAttribute(149, "class", "parameter-summary");
                builder.AddAttribute(150, ScopeId);
                // Writes one label and value pair for each entry in result.Parameters, in list
                // order; an empty list leaves the section empty.
                foreach (var parameter in result.Parameters)
                {
                    builder.OpenElement(151, "div");
                    builder.AddAttribute(152, ScopeId);
                    builder.OpenElement(153, "span");
                    builder.AddAttribute(154, ScopeId);
                    builder.AddContent(155, parameter.Label);
                    builder.CloseElement();
                    builder.OpenElement(156, "strong");
                    builder.AddAttribute(157, ScopeId);
                    builder.AddContent(158, parameter.Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();

                // A result with zero rows shows only this message, so neither the column headers
                // nor the total footer appear.
                if (result.Rows.Count == 0)
                {
                    builder.AddMarkupContent(159, "<div class=\"empty-report\" b-1fbpdvztmo>No timetable records matched the selected parameters.</div>");
                }
                else
                {
                    builder.OpenElement(160, "div");
                    builder.AddAttribute(161, "class", "report-table-wrap");
                    builder.AddAttribute(162, ScopeId);
                    builder.OpenElement(163, "table");
                    builder.AddAttribute(164, ScopeId);
                    builder.OpenElement(165, "thead");
                    builder.AddAttribute(166, ScopeId);
                    builder.OpenElement(167, "tr");
                    builder.AddAttribute(168, ScopeId);
                    // Headers come from the definition's Columns. Cells are written by position
                    // with no check against the header count, so each row must list its cells in
                    // the same order as Columns.
                    foreach (var column in result.Definition.Columns)
                    {
                        builder.OpenElement(169, "th");
                        builder.AddAttribute(170, ScopeId);
                        builder.AddContent(171, column);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(172, "\n                            ");
                    builder.OpenElement(173, "tbody");
                    builder.AddAttribute(174, ScopeId);
                    foreach (var row in result.Rows)
                    {
                        builder.OpenElement(175, "tr");
                        builder.AddAttribute(176, ScopeId);
                        foreach (var cell in row.Cells)
                        {
                            builder.OpenElement(177, "td");
                            // A null attribute value makes the renderer omit the attribute, so
                            // non-numeric cells get no class attribute at all rather than an empty
                            // one.
                            builder.AddAttribute(178, "class", cell.IsNumeric ? "numeric" : null);
                            builder.AddAttribute(179, ScopeId);
                            builder.AddContent(180, cell.Value);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    // The footer row is added only for definitions that set ShowTotal. It is
                    // placed after tbody inside the same table.
                    if (result.Definition.ShowTotal)
                    {
                        builder.OpenElement(181, "tfoot");
                        builder.AddAttribute(182, ScopeId);
                        builder.OpenElement(183, "tr");
                        builder.AddAttribute(184, ScopeId);
                        builder.OpenElement(185, "th");
                        // Spanning Columns.Count minus one columns leaves exactly the last column
                        // for the total. With five columns, the label spans four and the number
                        // sits under the fifth, whichever column the totals were summed from.
                        builder.AddAttribute(186, "colspan", result.Definition.Columns.Count - 1);
                        builder.AddAttribute(187, ScopeId);
                        builder.AddContent(188, "Total periods");
                        builder.CloseElement();
                        builder.OpenElement(189, "th");
                        builder.AddAttribute(190, "class", "numeric");
                        builder.AddAttribute(191, ScopeId);
                        // "0.##" shows at most two decimals and drops trailing zeros: 36 shows as
                        // "36", 36.5 as "36.5" and 36.456 as "36.46". The decimal separator
                        // follows the current culture.
                        builder.AddContent(192, result.Total.ToString("0.##"));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(193, "footer");
                builder.AddAttribute(194, ScopeId);
                builder.AddMarkupContent(195, "<span b-1fbpdvztmo>Generated from BelbeTros365 timetable records</span>");
                builder.OpenElement(196, "span");
                builder.AddAttribute(197, ScopeId);
                // SourceNote is printed beside the fixed source line at the foot of the sheet.
                builder.AddContent(198, result.SourceNote);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        // Closes main. The dialog below sits outside it and outside every state branch, so it
        // renders whenever selectedReport is non-null.
        builder.CloseElement();

        if (selectedReport != null)
        {
            builder.OpenElement(199, "div");
            builder.AddAttribute(200, "class", "modal-backdrop screen-only");
            builder.AddAttribute(201, "role", "presentation");
            // Clicking the dimmed backdrop calls CloseParameters, the same handler as the close
            // and Cancel buttons.
            builder.AddAttribute(202, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseParameters));
            builder.AddAttribute(203, ScopeId);
            builder.OpenElement(204, "section");
            builder.AddAttribute(205, "class", "parameter-dialog");
            builder.AddAttribute(206, "role", "dialog");
            builder.AddAttribute(207, "aria-modal", "true");
            // Must match the id given to the dialog's h2 below, or assistive tools lose the
            // dialog's name.
            builder.AddAttribute(208, "aria-labelledby", "timetable-report-dialog-title");
            // Stops clicks inside the dialog from bubbling to the backdrop. Without it, any click
            // on a select or button in the form would also fire the backdrop's CloseParameters.
            builder.AddEventStopPropagationAttribute(209, "onclick", true);
            builder.AddAttribute(210, ScopeId);
            builder.OpenElement(211, "header");
            builder.AddAttribute(212, ScopeId);
            builder.OpenElement(213, "div");
            builder.AddAttribute(214, ScopeId);
            builder.OpenElement(215, "span");
            builder.AddAttribute(216, ScopeId);
            builder.AddContent(217, selectedReport.Category);
            builder.CloseElement();
            builder.OpenElement(218, "h2");
            builder.AddAttribute(219, "id", "timetable-report-dialog-title");
            builder.AddAttribute(220, ScopeId);
            builder.AddContent(221, selectedReport.Name);
            builder.CloseElement();
            builder.OpenElement(222, "p");
            builder.AddAttribute(223, ScopeId);
            builder.AddContent(224, selectedReport.Description);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(225, "button");
            builder.AddAttribute(226, "title", "Close");
            builder.AddAttribute(227, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseParameters));
            builder.AddAttribute(228, ScopeId);
            builder.AddMarkupContent(229, "<i class=\"bi bi-x-lg\" b-1fbpdvztmo></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(230, "\n            ");
            builder.OpenElement(231, "div");
            builder.AddAttribute(232, "class", "parameter-help");
            builder.AddAttribute(233, ScopeId);
            builder.AddMarkupContent(234, "<i class=\"bi bi-lightbulb\" b-1fbpdvztmo></i>");
            builder.OpenElement(235, "span");
            builder.AddAttribute(236, ScopeId);
            builder.AddMarkupContent(237, "<strong b-1fbpdvztmo>Report hint</strong>");
            builder.AddContent(238, selectedReport.Hint);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(239, "\n            ");

            builder.OpenElement(240, "div");
            builder.AddAttribute(241, "class", "parameter-grid");
            builder.AddAttribute(242, ScopeId);

            // Uses decides which fields the selected report takes. Each block is checked on its
            // own, so the fields always appear in this fixed order whatever order the definition
            // lists them in.
            if (Uses(ParameterKind.Year))
            {
                builder.OpenElement(243, "label");
                builder.AddAttribute(244, ScopeId);
                builder.AddContent(245, "Academic year ");
                // Academic year and campus always show the required marker, while section, teacher
                // and room show it only when the report's Required value names them.
                builder.AddMarkupContent(246, "<span class=\"required\" b-1fbpdvztmo>*</span>");
                builder.OpenElement(247, "select");
                builder.AddAttribute(248, "value", BindConverter.FormatValue(academicYearId));
                builder.AddAttribute(249, "onchange", EventCallback.Factory.CreateBinder(this, value => academicYearId = value, academicYearId));
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(250, ScopeId);
                builder.OpenElement(251, "option");
                // The placeholder option carries "0", so the binder writes 0 into academicYearId
                // when nothing is chosen; the other options carry year ids.
                builder.AddAttribute(252, "value", "0");
                builder.AddAttribute(253, ScopeId);
                builder.AddContent(254, "Select academic year");
                builder.CloseElement();
                foreach (AcademicYearResponse year in AcademicYearOptions)
                {
                    builder.OpenElement(255, "option");
                    builder.AddAttribute(256, "value", year.AcademicYearId);
                    builder.AddAttribute(257, ScopeId);
                    builder.AddContent(258, year.YearName);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(259, "<small b-1fbpdvztmo>Limits the report to one timetable planning year.</small>");
                builder.CloseElement();
            }

            if (Uses(ParameterKind.Campus))
            {
                builder.OpenElement(260, "label");
                builder.AddAttribute(261, ScopeId);
                builder.AddContent(262, "Campus ");
                builder.AddMarkupContent(263, "<span class=\"required\" b-1fbpdvztmo>*</span>");
                builder.OpenElement(264, "select");
                builder.AddAttribute(265, "value", BindConverter.FormatValue(campusId));
                // The new campus is assigned before OnCampusChanged runs, so that method reads the
                // new value; reversing the two lines would hand it the old campus.
                builder.AddAttribute(266, "onchange", EventCallback.Factory.CreateBinder(this, value =>
                {
                    campusId = value;
                    OnCampusChanged();
                }, campusId));
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(267, ScopeId);
                builder.OpenElement(268, "option");
                builder.AddAttribute(269, "value", "0");
                builder.AddAttribute(270, ScopeId);
                builder.AddContent(271, "Select campus");
                builder.CloseElement();
                foreach (CampusResponse campus in CampusOptions)
                {
                    builder.OpenElement(272, "option");
                    builder.AddAttribute(273, "value", campus.CampusId);
                    builder.AddAttribute(274, ScopeId);
                    builder.AddContent(275, campus.CampusName);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(276, "<small b-1fbpdvztmo>Campus values come from active master data.</small>");
                builder.CloseElement();
            }

            if (Uses(ParameterKind.Grade))
            {
                builder.OpenElement(277, "label");
                builder.AddAttribute(278, ScopeId);
                builder.AddContent(279, "Grade");
                builder.OpenElement(280, "select");
                builder.AddAttribute(281, "value", BindConverter.FormatValue(gradeLevelId));
                // As with campus, gradeLevelId is assigned first so that OnGradeChanged reads the
                // new grade.
                builder.AddAttribute(282, "onchange", EventCallback.Factory.CreateBinder(this, value =>
                {
                    gradeLevelId = value;
                    OnGradeChanged();
                }, gradeLevelId));
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(283, ScopeId);
                builder.OpenElement(284, "option");
                builder.AddAttribute(285, "value", "0");
                builder.AddAttribute(286, ScopeId);
                builder.AddContent(287, "All grades");
                builder.CloseElement();
                foreach (GradeLevelResponse grade in GradeOptions)
                {
                    builder.OpenElement(288, "option");
                    builder.AddAttribute(289, "value", grade.GradeLevelId);
                    builder.AddAttribute(290, ScopeId);
                    builder.AddContent(291, grade.GradeName);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(292, "<small b-1fbpdvztmo>Narrow schedule rows to one grade.</small>");
                builder.CloseElement();
            }

            if (Uses(ParameterKind.Section))
            {
                builder.OpenElement(293, "label");
                builder.AddAttribute(294, ScopeId);
                builder.AddContent(295, "Section ");
                // The marker here depends on Required, unlike the year and campus fields above.
                if (selectedReport.Required == RequiredParameter.Section)
                {
                    builder.AddMarkupContent(296, "<span class=\"required\" b-1fbpdvztmo>*</span>");
                }
                builder.OpenElement(297, "select");
                // The section select is disabled until a grade id above zero is chosen. A false
                // value for disabled makes the renderer drop the attribute, which enables the
                // select.
                builder.AddAttribute(298, "disabled", gradeLevelId <= 0);
                builder.AddAttribute(299, "value", BindConverter.FormatValue(sectionId));
                builder.AddAttribute(300, "onchange", EventCallback.Factory.CreateBinder(this, value => sectionId = value, sectionId));
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(301, ScopeId);
                builder.OpenElement(302, "option");
                builder.AddAttribute(303, "value", "0");
                builder.AddAttribute(304, ScopeId);
                builder.AddContent(305, "All sections");
                builder.CloseElement();
                foreach (SectionResponse section in SectionOptions)
                {
                    builder.OpenElement(306, "option");
                    builder.AddAttribute(307, "value", section.SectionId);
                    builder.AddAttribute(308, ScopeId);
                    builder.AddContent(309, section.SectionName);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(310, "<small b-1fbpdvztmo>Select a grade first for section LOV values.</small>");
                builder.CloseElement();
            }

            if (Uses(ParameterKind.Day))
            {
                builder.OpenElement(311, "label");
                builder.AddAttribute(312, ScopeId);
                builder.AddContent(313, "Day of week");
                builder.OpenElement(314, "select");
                builder.AddAttribute(315, "value", BindConverter.FormatValue(dayOfWeek));
                builder.AddAttribute(316, "onchange", EventCallback.Factory.CreateBinder(this, value => dayOfWeek = value, dayOfWeek));
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(317, ScopeId);
                builder.OpenElement(318, "option");
                builder.AddAttribute(319, "value", "0");
                builder.AddAttribute(320, ScopeId);
                builder.AddContent(321, "All days");
                builder.CloseElement();
                // Day values come from DayOptions as id and name pairs; 0 stands for all days.
                foreach (LovOption day in DayOptions)
                {
                    builder.OpenElement(322, "option");
                    builder.AddAttribute(323, "value", day.Id);
                    builder.AddAttribute(324, ScopeId);
                    builder.AddContent(325, day.Name);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(326, "<small b-1fbpdvztmo>Uses the timetable working-day sequence.</small>");
                builder.CloseElement();
            }

            if (Uses(ParameterKind.Teacher))
            {
                builder.OpenElement(327, "label");
                builder.AddAttribute(328, ScopeId);
                builder.AddContent(329, "Teacher ");
                if (selectedReport.Required == RequiredParameter.Teacher)
                {
                    builder.AddMarkupContent(330, "<span class=\"required\" b-1fbpdvztmo>*</span>");
                }
                builder.OpenElement(331, "select");
                builder.AddAttribute(332, "value", BindConverter.FormatValue(staffId));
                builder.AddAttribute(333, "onchange", EventCallback.Factory.CreateBinder(this, value => staffId = value, staffId));
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(334, ScopeId);
                builder.OpenElement(335, "option");
                builder.AddAttribute(336, "value", "0");
                builder.AddAttribute(337, ScopeId);
                builder.AddContent(338, "All teachers");
                builder.CloseElement();
                foreach (StaffMemberResponse teacher in TeacherOptions)
                {
                    builder.OpenElement(339, "option");
                    builder.AddAttribute(340, "value", teacher.StaffId);
                    builder.AddAttribute(341, ScopeId);
                    // Each teacher option reads as staff code, a dash, then staff name, while its
                    // value is the staff id.
                    builder.AddContent(342, teacher.StaffCode);
                    builder.AddContent(343, " - ");
                    builder.AddContent(344, teacher.StaffName);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(345, "<small b-1fbpdvztmo>Teaching staff LOV is filtered by campus.</small>");
                builder.CloseElement();
            }

            if (Uses(ParameterKind.Subject))
            {
                builder.OpenElement(346, "label");
                builder.AddAttribute(347, ScopeId);
                builder.AddContent(348, "Subject");
                builder.OpenElement(349, "select");
                builder.AddAttribute(350, "value", BindConverter.FormatValue(subjectId));
                builder.AddAttribute(351, "onchange", EventCallback.Factory.CreateBinder(this, value => subjectId = value, subjectId));
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(352, ScopeId);
                builder.OpenElement(353, "option");
                builder.AddAttribute(354, "value", "0");
                builder.AddAttribute(355, ScopeId);
                builder.AddContent(356, "All subjects");
                builder.CloseElement();
                foreach (SubjectResponse subject in SubjectOptions)
                {
                    builder.OpenElement(357, "option");
                    builder.AddAttribute(358, "value", subject.SubjectId);
                    builder.AddAttribute(359, ScopeId);
                    builder.AddContent(360, subject.SubjectCode);
                    builder.AddContent(361, " - ");
                    builder.AddContent(362, subject.SubjectName);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(363, "<small b-1fbpdvztmo>Values come from active subject setup.</small>");
                builder.CloseElement();
            }

            if (Uses(ParameterKind.Room))
            {
                builder.OpenElement(364, "label");
                builder.AddAttribute(365, ScopeId);
                builder.AddContent(366, "Room ");
                if (selectedReport.Required == RequiredParameter.Room)
                {
                    builder.AddMarkupContent(367, "<span class=\"required\" b-1fbpdvztmo>*</span>");
                }
                builder.OpenElement(368, "select");
                builder.AddAttribute(369, "value", BindConverter.FormatValue(roomName));
                // Room binds a string rather than an id, so roomName receives the room text
                // exactly as listed in RoomOptions.
                builder.AddAttribute(370, "onchange", EventCallback.Factory.CreateBinder(this, value => roomName = value, roomName));
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(371, ScopeId);
                builder.OpenElement(372, "option");
                // A value attribute with no argument renders bare, so this "All rooms" option has
                // no "0" like the id-based fields; room and publication bind strings rather than
                // ids.
                builder.AddAttribute(373, "value");
                builder.AddAttribute(374, ScopeId);
                builder.AddContent(375, "All rooms");
                builder.CloseElement();
                foreach (string room in RoomOptions)
                {
                    builder.OpenElement(376, "option");
                    builder.AddAttribute(377, "value", room);
                    builder.AddAttribute(378, ScopeId);
                    builder.AddContent(379, room);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(380, "<small b-1fbpdvztmo>Room LOV values come from existing timetable slots.</small>");
                builder.CloseElement();
            }

            if (Uses(ParameterKind.Period))
            {
                builder.OpenElement(381, "label");
                builder.AddAttribute(382, ScopeId);
                builder.AddContent(383, "Period");
                builder.OpenElement(384, "select");
                builder.AddAttribute(385, "value", BindConverter.FormatValue(periodNumber));
                builder.AddAttribute(386, "onchange", EventCallback.Factory.CreateBinder(this, value => periodNumber = value, periodNumber));
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(387, ScopeId);
                builder.OpenElement(388, "option");
                builder.AddAttribute(389, "value", "0");
                builder.AddAttribute(390, ScopeId);
                builder.AddContent(391, "All periods");
                builder.CloseElement();
                foreach (int period in PeriodOptions)
                {
                    builder.OpenElement(392, "option");
                    // Period options carry the number as their value and read as "Period" followed
                    // by it, e.g. "Period 3".
                    builder.AddAttribute(393, "value", period);
                    builder.AddAttribute(394, ScopeId);
                    builder.AddContent(395, "Period ");
                    builder.AddContent(396, period);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(397, "<small b-1fbpdvztmo>Period values adapt to the selected campus and year.</small>");
                builder.CloseElement();
            }

            if (Uses(ParameterKind.Publication))
            {
                builder.OpenElement(398, "label");
                builder.AddAttribute(399, ScopeId);
                builder.AddContent(400, "Publication state");
                builder.OpenElement(401, "select");
                builder.AddAttribute(402, "value", BindConverter.FormatValue(publication));
                builder.AddAttribute(403, "onchange", EventCallback.Factory.CreateBinder(this, value => publication = value, publication));
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(404, ScopeId);
                builder.OpenElement(405, "option");
                builder.AddAttribute(406, "value");
                builder.AddAttribute(407, ScopeId);
                builder.AddContent(408, "All states");
                builder.CloseElement();
                // Publication choices are two fixed strings written here rather than loaded option
                // lists; the bound publication field receives "Published", "Draft" or the bare
                // value of the first option.
                builder.OpenElement(409, "option");
                builder.AddAttribute(410, "value", "Published");
                builder.AddAttribute(411, ScopeId);
                builder.AddContent(412, "Published");
                builder.CloseElement();
                builder.OpenElement(413, "option");
                builder.AddAttribute(414, "value", "Draft");
                builder.AddAttribute(415, ScopeId);
                builder.AddContent(416, "Draft");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(417, "<small b-1fbpdvztmo>Compare published and draft timetable structures.</small>");
                builder.CloseElement();
            }

            if (Uses(ParameterKind.Threshold))
            {
                builder.OpenElement(418, "label");
                builder.AddAttribute(419, ScopeId);
                builder.AddContent(420, "Minimum periods");
                builder.OpenElement(421, "input");
                builder.AddAttribute(422, "type", "number");
                // min and step guide the browser's spinner and its validation; the value reaching
                // threshold is whatever the binder parses from the field.
                builder.AddAttribute(423, "min", "1");
                builder.AddAttribute(424, "step", "1");
                // The value is formatted and parsed with the invariant culture, so decimals always
                // use a point, as a number input expects. This holds whatever the user's culture;
                // formatting in one culture and parsing in another would misread them.
                builder.AddAttribute(425, "value", BindConverter.FormatValue(threshold, CultureInfo.InvariantCulture));
                builder.AddAttribute(426, "onchange", EventCallback.Factory.CreateBinder(this, value => threshold = value, threshold, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(427, ScopeId);
                builder.CloseElement();
                builder.AddMarkupContent(428, "<small b-1fbpdvztmo>Only groups meeting this period threshold are included.</small>");
                builder.CloseElement();
            }

            builder.CloseElement();

            // The error box appears only for a non-blank message, so a whitespace-only
            // parameterError stays hidden.
            if (!string.IsNullOrWhiteSpace(parameterError))
            {
                builder.OpenElement(429, "div");
                builder.AddAttribute(430, "class", "parameter-error");
                builder.AddAttribute(431, ScopeId);
                builder.AddMarkupContent(432, "<i class=\"bi bi-exclamation-circle\" b-1fbpdvztmo></i>");
                builder.AddContent(433, parameterError);
                builder.CloseElement();
            }

            builder.OpenElement(434, "footer");
            builder.AddAttribute(435, ScopeId);
            builder.OpenElement(436, "button");
            builder.AddAttribute(437, "class", "cancel");
            builder.AddAttribute(438, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseParameters));
            builder.AddAttribute(439, ScopeId);
            builder.AddContent(440, "Cancel");
            builder.CloseElement();
            builder.OpenElement(441, "button");
            builder.AddAttribute(442, "class", "run");
            // The Run button calls RunReportAsync and is disabled while isRunning is true, and a
            // disabled button raises no clicks, so repeat clicks during a run do nothing.
            builder.AddAttribute(443, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RunReportAsync));
            builder.AddAttribute(444, "disabled", isRunning);
            builder.AddAttribute(445, ScopeId);
            // While running, a spinner replaces the play icon and the label switches to
            // "Running...".
            if (isRunning)
            {
                builder.AddMarkupContent(446, "<span class=\"spinner\" b-1fbpdvztmo></span>");
            }
            else
            {
                builder.AddMarkupContent(447, "<i class=\"bi bi-play-fill\" b-1fbpdvztmo></i>");
            }
            builder.AddContent(448, isRunning ? "Running..." : "Run report");
            builder.CloseElement();
            builder.CloseElement();
            // These two Close calls end the dialog section and then the backdrop that wraps it.
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
