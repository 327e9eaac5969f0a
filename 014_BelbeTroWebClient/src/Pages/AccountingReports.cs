/*
 * Renders the accounting reports page as one Blazor render tree: a page header, the finance tabs,
 * then a state panel or the report catalog, a generated report sheet and a parameter dialog.
 * Fields and properties set elsewhere in the component drive what appears: isLoading, IsReady and
 * HasAccess choose the panel, searchText narrows the catalog, selectedReport opens the dialog and
 * result holds the last run. The path is catalog button to OpenParameters, dialog controls bound
 * to filter fields, then RunReportAsync, whose result fills the sheet and enables
 * ExportToExcelAsync and PrintAsync.
 */
namespace BelbeTro.Web.Client.Pages
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Net.Http.Json;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.JSInterop;

    public partial class AccountingReports : ComponentBase
    {
        /// <summary>
        /// Rebuilds the whole page markup on every render. Each frame carries a fixed sequence
        /// number that the renderer uses to diff against the previous render. Keep the numbers
        /// unique and unchanged when editing, because reusing or shifting them makes the diff match
        /// the wrong frames. Inside loops the same number repeats on each pass, which is expected.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Sets the browser tab title through the PageTitle component, separately from the
            // visible h1 that follows.
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(2, "Accounting Reports");
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(3, "\n\n");
            __builder.OpenElement(4, "main");
            __builder.AddAttribute(5, "class", "reports-page");
            // Every element here carries this attribute so that the component's scoped stylesheet
            // selectors match it. Any element added to this page needs the same attribute, or
            // scoped styles will not apply to it.
            __builder.AddAttribute(6, "b-56rlup6nb8");
            __builder.OpenElement(7, "header");
            __builder.AddAttribute(8, "class", "page-head screen-only");
            __builder.AddAttribute(9, "b-56rlup6nb8");
            __builder.AddMarkupContent(10, "<div b-56rlup6nb8><span b-56rlup6nb8>Finance Accounting</span><h1 b-56rlup6nb8>Accounting Reports</h1></div>\n        ");
            // NavLink renders an anchor back to the accounting dashboard route and can mark itself
            // active when the current address matches that route.
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(11);
            __builder.AddComponentParameter(12, "href", "/finance/accounting");
            __builder.AddAttribute(13, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddMarkupContent(14, "<i class=\"bi bi-arrow-left\" b-56rlup6nb8></i> Accounting dashboard");
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(15, "\n    ");
            // The finance module tab strip appears in every state below, including loading and
            // access-denied, because it sits outside the state chain.
            __builder.OpenComponent<BelbeTro.Web.Client.FinanceModuleTabs>(16);
            __builder.CloseComponent();

    // The checks run in a fixed order: loading first, then readiness, then access, and only then
    // the catalog. A user who is not ready is told to sign in even if HasAccess would also be
    // false, so reordering these branches changes which message wins.
    if (isLoading)
    {

            __builder.AddMarkupContent(17, "<section class=\"state-panel screen-only\" b-56rlup6nb8><span class=\"spinner\" b-56rlup6nb8></span> Loading accounting reporting data...</section>");

    }
    else if (!IsReady)
    {

            __builder.AddMarkupContent(18, "<section class=\"state-panel screen-only\" b-56rlup6nb8>Sign in from Home to use Accounting Reports.</section>");

    }
    else if (!HasAccess)
    {

            __builder.AddMarkupContent(19, "<section class=\"state-panel screen-only\" b-56rlup6nb8>You do not have access to Accounting Reports.</section>");

    }
    else
    {
            __builder.OpenElement(20, "section");
            __builder.AddAttribute(21, "class", "catalog-head screen-only");
            __builder.AddAttribute(22, "b-56rlup6nb8");
            __builder.OpenElement(23, "div");
            __builder.AddAttribute(24, "b-56rlup6nb8");
            __builder.AddMarkupContent(25, "<span b-56rlup6nb8>Report catalog</span>");
            __builder.AddMarkupContent(26, "<h2 b-56rlup6nb8>Choose an accounting report</h2>");
            __builder.OpenElement(27, "p");
            __builder.AddAttribute(28, "b-56rlup6nb8");
            // Counts every defined report, not only those matching the search, so this figure
            // stays the same while the user types.
            __builder.AddContent(29, 
                            Reports.Count
            );
            __builder.AddContent(30, " reports with guided parameters and list-of-value controls.");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(31, "\n            ");
            __builder.OpenElement(32, "label");
            __builder.AddAttribute(33, "b-56rlup6nb8");
            __builder.AddMarkupContent(34, "<i class=\"bi bi-search\" b-56rlup6nb8></i>");
            __builder.OpenElement(35, "input");
            __builder.AddAttribute(36, "placeholder", "Search reports");
            // The input shows the current searchText, and the oninput binder writes it back on
            // every keystroke rather than on blur. The handler's re-render is what refreshes the
            // catalog as the user types.
            __builder.AddAttribute(37, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
                                       searchText
            ));
            __builder.AddAttribute(38, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => searchText = __value, searchText));
            // Tells the renderer that this event updates the element's value attribute. The
            // browser's typed value then stays in place instead of being overwritten by a stale
            // render.
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(39, "b-56rlup6nb8");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(40, "\n        ");
            __builder.OpenElement(41, "section");
            __builder.AddAttribute(42, "class", "report-catalog screen-only");
            __builder.AddAttribute(43, "b-56rlup6nb8");

            // Groups the filtered reports by Category. LINQ GroupBy keeps groups in the order each
            // category first appears and keeps reports in their original order within a group. For
            // example, reports in categories A, B, A produce group A with two reports, then group
            // B with one.
            foreach (IGrouping<string, ReportDefinition> group in FilteredReports.GroupBy(report => report.Category))
            {

            __builder.OpenElement(44, "div");
            __builder.AddAttribute(45, "class", "report-group");
            __builder.AddAttribute(46, "b-56rlup6nb8");
            __builder.OpenElement(47, "header");
            __builder.AddAttribute(48, "b-56rlup6nb8");
            __builder.OpenElement(49, "span");
            __builder.AddAttribute(50, "b-56rlup6nb8");
            __builder.AddContent(51, 
                                group.Key
                );
            __builder.CloseElement();
            __builder.OpenElement(52, "small");
            __builder.AddAttribute(53, "b-56rlup6nb8");
            // Counts the reports in this group after filtering. A category with 5 reports of which
            // 2 match the search shows "2 reports".
            __builder.AddContent(54, 
                                group.Count()
                );
            __builder.AddContent(55, " reports");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(56, "div");
            __builder.AddAttribute(57, "class", "report-list");
            __builder.AddAttribute(58, "b-56rlup6nb8");

                foreach (var definition in group)
                {

            __builder.OpenElement(59, "button");
            __builder.AddAttribute(60, "class", "report-item");
            // The lambda captures the foreach variable. C# gives each iteration its own variable,
            // so each button opens the parameter dialog for its own report, not the last one in
            // the loop.
            __builder.AddAttribute(61, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OpenParameters(definition)));
            __builder.AddAttribute(62, "b-56rlup6nb8");
            __builder.OpenElement(63, "i");
            // Builds the icon's class by prefixing the report's Icon value with "bi ". Icon
            // "bi-book" gives class "bi bi-book", so Icon should hold only the specific icon
            // class.
            __builder.AddAttribute(64, "class", "bi " + (
                           definition.Icon
            ));
            __builder.AddAttribute(65, "b-56rlup6nb8");
            __builder.CloseElement();
            __builder.OpenElement(66, "span");
            __builder.AddAttribute(67, "b-56rlup6nb8");
            __builder.OpenElement(68, "strong");
            __builder.AddAttribute(69, "b-56rlup6nb8");
            __builder.AddContent(70, 
                                       definition.Name
                );
            __builder.CloseElement();
            __builder.OpenElement(71, "small");
            __builder.AddAttribute(72, "b-56rlup6nb8");
            __builder.AddContent(73, 
                                         definition.Description
                );
            __builder.CloseElement();
            __builder.OpenElement(74, "em");
            __builder.AddAttribute(75, "b-56rlup6nb8");
            // Each catalog entry shows a short text from ParameterSummary, which is computed from
            // the definition on every render.
            __builder.AddContent(76, 
                                      ParameterSummary(definition)
                );
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(77, "<i class=\"bi bi-chevron-right\" b-56rlup6nb8></i>");
            __builder.CloseElement();

                }

            __builder.CloseElement();
            __builder.CloseElement();

            }

            __builder.CloseElement();

            // Shown beneath the empty catalog section when the search leaves no reports; the
            // catalog section itself is still emitted, just with no groups.
            if (!FilteredReports.Any())
            {

            __builder.AddMarkupContent(78, "<section class=\"state-panel screen-only\" b-56rlup6nb8>No reports match your search.</section>");

            }

            // The result block appears only after a run has produced a result. It stays visible
            // while the dialog is open for another report, until a new result replaces it.
            if (result is not null)
            {
            __builder.OpenElement(79, "section");
            __builder.AddAttribute(80, "class", "report-actions screen-only");
            __builder.AddAttribute(81, "b-56rlup6nb8");
            __builder.OpenElement(82, "div");
            __builder.AddAttribute(83, "b-56rlup6nb8");
            __builder.OpenElement(84, "strong");
            __builder.AddAttribute(85, "b-56rlup6nb8");
            // The action bar repeats the report name and row count of the current result, for
            // example "Trial Balance" and "42 rows generated".
            __builder.AddContent(86, 
                            result.Definition.Name
            );
            __builder.CloseElement();
            __builder.OpenElement(87, "span");
            __builder.AddAttribute(88, "b-56rlup6nb8");
            __builder.AddContent(89, 
                            result.Rows.Count
            );
            __builder.AddContent(90, " rows generated");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(91, "div");
            __builder.AddAttribute(92, "class", "action-buttons");
            __builder.AddAttribute(93, "b-56rlup6nb8");
            __builder.OpenElement(94, "button");
            __builder.AddAttribute(95, "class", "excel");
            // Binding the method group lets the EventCallback await ExportToExcelAsync and then
            // re-render the component once it finishes.
            __builder.AddAttribute(96, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
                            ExportToExcelAsync
            ));
            __builder.AddAttribute(97, "b-56rlup6nb8");
            __builder.AddMarkupContent(98, "<i class=\"bi bi-file-earmark-excel\" b-56rlup6nb8></i> Export to Excel");
            __builder.CloseElement();
            __builder.OpenElement(99, "button");
            // PrintAsync is wired the same way as export. The report sheet below is the content it
            // has to print, since everything else here is marked screen-only.
            __builder.AddAttribute(100, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
                            PrintAsync
            ));
            __builder.AddAttribute(101, "b-56rlup6nb8");
            __builder.AddMarkupContent(102, "<i class=\"bi bi-printer\" b-56rlup6nb8></i> Print report");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(103, "\n            ");
            __builder.OpenElement(104, "article");
            __builder.AddAttribute(105, "class", "report-sheet");
            __builder.AddAttribute(106, "b-56rlup6nb8");
            __builder.OpenElement(107, "header");
            __builder.AddAttribute(108, "class", "document-head");
            __builder.AddAttribute(109, "b-56rlup6nb8");
            // Places the school brand component in the sheet header, passing a document class and
            // the "Accounting Reports" subtitle as parameters.
            __builder.OpenComponent<BelbeTro.Web.Client.SchoolBrand>(110);
            __builder.AddComponentParameter(111, "Class", "document");
            __builder.AddComponentParameter(112, "Subtitle", "Accounting Reports");
            __builder.CloseComponent();
            __builder.OpenElement(113, "div");
            __builder.AddAttribute(114, "class", "report-title");
            __builder.AddAttribute(115, "b-56rlup6nb8");
            __builder.AddMarkupContent(116, "<span b-56rlup6nb8>Finance Accounting</span>");
            __builder.OpenElement(117, "h1");
            __builder.AddAttribute(118, "b-56rlup6nb8");
            __builder.AddContent(119, 
                                      result.Definition.Name
            );
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(120, "div");
            __builder.AddAttribute(121, "class", "run-meta");
            __builder.AddAttribute(122, "b-56rlup6nb8");
            __builder.OpenElement(123, "span");
            __builder.AddAttribute(124, "b-56rlup6nb8");
            __builder.AddContent(125, "Run date");
            __builder.OpenElement(126, "strong");
            __builder.AddAttribute(127, "b-56rlup6nb8");
            // Formats the run timestamp with the current culture: "dd MMM yyyy" gives a two-digit
            // day, the abbreviated month name and a four-digit year.
            __builder.AddContent(128, 
                                        result.RunAt.ToString("dd MMM yyyy")
            );
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(129, "span");
            __builder.AddAttribute(130, "b-56rlup6nb8");
            __builder.AddContent(131, "Run time");
            __builder.OpenElement(132, "strong");
            __builder.AddAttribute(133, "b-56rlup6nb8");
            // "hh" is the 12-hour clock and "tt" the culture's AM/PM designator. A run at 14:05
            // therefore shows as "02:05 PM" in an English culture, and the designator changes with
            // the culture.
            __builder.AddContent(134, 
                                        result.RunAt.ToString("hh:mm tt")
            );
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(135, "span");
            __builder.AddAttribute(136, "b-56rlup6nb8");
            __builder.AddContent(137, "Run by");
            __builder.OpenElement(138, "strong");
            __builder.AddAttribute(139, "b-56rlup6nb8");
            // RunBy is rendered as text. Because it is read at render time, it reflects the
            // current value rather than a value stored with the result.
            __builder.AddContent(140, 
                                        RunBy
            );
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(141, "\n                ");
            __builder.OpenElement(142, "section");
            __builder.AddAttribute(143, "class", "parameter-summary");
            __builder.AddAttribute(144, "b-56rlup6nb8");

                // Lists the parameters recorded in the result, not the dialog's current
                // selections. The sheet therefore still describes the run that produced it after
                // the user changes the dialog.
                foreach (ReportParameter parameter in result.Parameters)
                {

            __builder.OpenElement(145, "div");
            __builder.AddAttribute(146, "b-56rlup6nb8");
            __builder.OpenElement(147, "span");
            __builder.AddAttribute(148, "b-56rlup6nb8");
            __builder.AddContent(149, 
                                    parameter.Label
                );
            __builder.CloseElement();
            __builder.OpenElement(150, "strong");
            __builder.AddAttribute(151, "b-56rlup6nb8");
            __builder.AddContent(152, 
                                    parameter.Value
                );
            __builder.CloseElement();
            __builder.CloseElement();

                }

            __builder.CloseElement();

                // Zero rows shows a message instead of an empty table. The parameter summary and
                // footer still render, so the sheet records what was searched.
                if (result.Rows.Count == 0)
                {

            __builder.AddMarkupContent(153, "<div class=\"empty-report\" b-56rlup6nb8>No accounting records matched the selected parameters.</div>");

                }
                else
                {
            __builder.OpenElement(154, "div");
            __builder.AddAttribute(155, "class", "report-table-wrap");
            __builder.AddAttribute(156, "b-56rlup6nb8");
            __builder.OpenElement(157, "table");
            __builder.AddAttribute(158, "b-56rlup6nb8");
            __builder.OpenElement(159, "thead");
            __builder.AddAttribute(160, "b-56rlup6nb8");
            __builder.OpenElement(161, "tr");
            __builder.AddAttribute(162, "b-56rlup6nb8");

                            // Header cells come from the definition's Columns, while body cells
                            // come from each row's Cells. The table lines up only when every row
                            // supplies cells in the same order and number as Columns.
                            foreach (string column in result.Definition.Columns)
                            {

            __builder.OpenElement(163, "th");
            __builder.AddAttribute(164, "b-56rlup6nb8");
            __builder.AddContent(165, 
                                        column
                );
            __builder.CloseElement();

                            }

            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(166, "tbody");
            __builder.AddAttribute(167, "b-56rlup6nb8");

                            foreach (ReportRow row in result.Rows)
                            {

            __builder.OpenElement(168, "tr");
            __builder.AddAttribute(169, "b-56rlup6nb8");

                                foreach (ReportCell cell in row.Cells)
                                {

            __builder.OpenElement(170, "td");
            // A null attribute value makes the renderer omit the attribute, so non-numeric cells
            // get no class attribute at all rather than an empty one.
            __builder.AddAttribute(171, "class", 
                                        cell.IsNumeric ? "numeric" : null
                );
            __builder.AddAttribute(172, "b-56rlup6nb8");
            __builder.AddContent(173, 
                                        cell.Value
                );
            __builder.CloseElement();

                                }

            __builder.CloseElement();

                            }

            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();

                }

            __builder.OpenElement(174, "footer");
            __builder.AddAttribute(175, "b-56rlup6nb8");
            __builder.AddMarkupContent(176, "<span b-56rlup6nb8>Generated from authorized BelbeTros365 accounting records</span>");
            __builder.OpenElement(177, "span");
            __builder.AddAttribute(178, "b-56rlup6nb8");
            // The footer pairs a fixed provenance line with the result's SourceNote text.
            __builder.AddContent(179, 
                            result.SourceNote
            );
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();

            }

    }

            // Closes main. The parameter dialog below sits outside it, so it is not limited by the
            // loading, sign-in or access branches and depends only on selectedReport.
            __builder.CloseElement();

    // selectedReport is set by a catalog button through OpenParameters. CloseParameters, used by
    // the backdrop, the close button and Cancel, hides the dialog again.
    if (selectedReport is not null)
    {
            __builder.OpenElement(180, "div");
            __builder.AddAttribute(181, "class", "modal-backdrop screen-only");
            // Clicking the dark backdrop anywhere outside the dialog calls CloseParameters.
            __builder.AddAttribute(182, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseParameters));
            __builder.AddAttribute(183, "b-56rlup6nb8");
            __builder.OpenElement(184, "section");
            __builder.AddAttribute(185, "class", "parameter-dialog");
            __builder.AddAttribute(186, "role", "dialog");
            __builder.AddAttribute(187, "aria-modal", "true");
            // aria-labelledby points at the h2 id set below, so assistive technology announces the
            // report name as the dialog title. Both strings must stay identical.
            __builder.AddAttribute(188, "aria-labelledby", "accounting-report-dialog-title");
            // Stops clicks inside the dialog from bubbling up to the backdrop. Without this,
            // choosing a value or pressing Run would also close the dialog.
            __builder.AddEventStopPropagationAttribute(189, "onclick", true);
            __builder.AddAttribute(190, "b-56rlup6nb8");
            __builder.OpenElement(191, "header");
            __builder.AddAttribute(192, "b-56rlup6nb8");
            __builder.OpenElement(193, "div");
            __builder.AddAttribute(194, "b-56rlup6nb8");
            __builder.OpenElement(195, "span");
            __builder.AddAttribute(196, "b-56rlup6nb8");
            __builder.AddContent(197, 
                                selectedReport.Category
            );
            __builder.CloseElement();
            __builder.OpenElement(198, "h2");
            __builder.AddAttribute(199, "id", "accounting-report-dialog-title");
            __builder.AddAttribute(200, "b-56rlup6nb8");
            __builder.AddContent(201, 
                                selectedReport.Name
            );
            __builder.CloseElement();
            __builder.OpenElement(202, "p");
            __builder.AddAttribute(203, "b-56rlup6nb8");
            __builder.AddContent(204, 
                                selectedReport.Description
            );
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(205, "button");
            __builder.AddAttribute(206, "title", "Close");
            __builder.AddAttribute(207, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseParameters));
            __builder.AddAttribute(208, "b-56rlup6nb8");
            __builder.AddMarkupContent(209, "<i class=\"bi bi-x-lg\" b-56rlup6nb8></i>");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(210, "\n        ");
            __builder.OpenElement(211, "div");
            __builder.AddAttribute(212, "class", "parameter-help");
            __builder.AddAttribute(213, "b-56rlup6nb8");
            __builder.AddMarkupContent(214, "<i class=\"bi bi-lightbulb\" b-56rlup6nb8></i>");
            __builder.OpenElement(215, "span");
            __builder.AddAttribute(216, "b-56rlup6nb8");
            __builder.AddMarkupContent(217, "<strong b-56rlup6nb8>Report hint</strong>");
            // The hint text comes from the selected definition and appears after the fixed "Report
            // hint" heading.
            __builder.AddContent(218, 
                                selectedReport.Hint
            );
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(219, "\n        ");
            __builder.OpenElement(220, "div");
            __builder.AddAttribute(221, "class", "parameter-grid");
            __builder.AddAttribute(222, "b-56rlup6nb8");

                // Each control below is rendered only when Uses reports that the selected report
                // takes that parameter kind. Every block has the same shape: a label, a select or
                // input bound to one field, and a help line. A report that uses none of the kinds
                // shows an empty grid.
                if (Uses(ParameterKind.Campus))
                {

            __builder.OpenElement(223, "label");
            __builder.AddAttribute(224, "b-56rlup6nb8");
            __builder.AddContent(225, "Campus");
            __builder.OpenElement(226, "select");
            __builder.AddAttribute(227, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
                                          campusId
            ));
            // The onchange binder writes campusId only when the selection is committed, and it
            // converts the option's text value back to the field's type.
            __builder.AddAttribute(228, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => campusId = __value, campusId));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(229, "b-56rlup6nb8");
            __builder.OpenElement(230, "option");
            // The option with value "0" represents the unfiltered choice. An id of 0 from
            // CampusOptions would be indistinguishable from "All campuses".
            __builder.AddAttribute(231, "value", "0");
            __builder.AddAttribute(232, "b-56rlup6nb8");
            __builder.AddContent(233, "All campuses");
            __builder.CloseElement();

                            foreach (LovOption option in CampusOptions)
                            {

            __builder.OpenElement(234, "option");
            __builder.AddAttribute(235, "value", 
                                       option.Id
                );
            __builder.AddAttribute(236, "b-56rlup6nb8");
            __builder.AddContent(237, 
                                       option.Name
                );
            __builder.CloseElement();

                            }

            __builder.CloseElement();
            __builder.AddMarkupContent(238, "<small b-56rlup6nb8>Campus values come from posted and source transactions.</small>");
            __builder.CloseElement();

                }

                if (Uses(ParameterKind.Period))
                {

            __builder.OpenElement(239, "label");
            __builder.AddAttribute(240, "b-56rlup6nb8");
            __builder.AddContent(241, "Accounting period");
            __builder.OpenElement(242, "select");
            __builder.AddAttribute(243, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
                                          periodId
            ));
            // This binder first stores the new periodId, then calls ApplyPeriod and waits for it,
            // so ApplyPeriod always sees the new selection. Choosing "0", the custom range, still
            // triggers ApplyPeriod.
            __builder.AddAttribute(244, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter(__value => { periodId = __value; return Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.InvokeAsynchronousDelegate(ApplyPeriod); }, periodId), periodId));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(245, "b-56rlup6nb8");
            __builder.OpenElement(246, "option");
            __builder.AddAttribute(247, "value", "0");
            __builder.AddAttribute(248, "b-56rlup6nb8");
            __builder.AddContent(249, "Custom date range");
            __builder.CloseElement();

                            foreach (AccountingPeriodResponse option in PeriodOptions)
                            {

            __builder.OpenElement(250, "option");
            // The option value is the period id, while the visible text joins name and status. A
            // period named "Q1" with status "Open" shows as "Q1 (Open)".
            __builder.AddAttribute(251, "value", 
                                       option.AccountingPeriodId
                );
            __builder.AddAttribute(252, "b-56rlup6nb8");
            __builder.AddContent(253, 
                                       option.PeriodName
                );
            __builder.AddContent(254, " (");
            __builder.AddContent(255, 
                                                     option.Status
                );
            __builder.AddContent(256, ")");
            __builder.CloseElement();

                            }

            __builder.CloseElement();
            __builder.AddMarkupContent(257, "<small b-56rlup6nb8>Select a period or retain custom dates.</small>");
            __builder.CloseElement();

                }

                if (Uses(ParameterKind.Account))
                {

            __builder.OpenElement(258, "label");
            __builder.AddAttribute(259, "b-56rlup6nb8");
            __builder.AddContent(260, "Account");
            __builder.OpenElement(261, "select");
            __builder.AddAttribute(262, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
                                          accountId
            ));
            __builder.AddAttribute(263, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => accountId = __value, accountId));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(264, "b-56rlup6nb8");
            __builder.OpenElement(265, "option");
            __builder.AddAttribute(266, "value", "0");
            __builder.AddAttribute(267, "b-56rlup6nb8");
            __builder.AddContent(268, "All accounts");
            __builder.CloseElement();

                            foreach (LovOption option in AccountOptions)
                            {

            __builder.OpenElement(269, "option");
            __builder.AddAttribute(270, "value", 
                                       option.Id
                );
            __builder.AddAttribute(271, "b-56rlup6nb8");
            __builder.AddContent(272, 
                                       option.Name
                );
            __builder.CloseElement();

                            }

            __builder.CloseElement();
            __builder.AddMarkupContent(273, "<small b-56rlup6nb8>Account code and name are shown together.</small>");
            __builder.CloseElement();

                }

                if (Uses(ParameterKind.AccountType))
                {

            __builder.OpenElement(274, "label");
            __builder.AddAttribute(275, "b-56rlup6nb8");
            __builder.AddContent(276, "Account type");
            __builder.OpenElement(277, "select");
            __builder.AddAttribute(278, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
                                          accountType
            ));
            __builder.AddAttribute(279, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => accountType = __value, accountType));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(280, "b-56rlup6nb8");
            __builder.OpenElement(281, "option");
            // The string-valued selects use a value attribute with no text for their catch-all
            // option, unlike the "0" used by the id-valued selects. Choosing it binds that
            // attribute's value rather than any listed option.
            __builder.AddAttribute(282, "value");
            __builder.AddAttribute(283, "b-56rlup6nb8");
            __builder.AddContent(284, "All account types");
            __builder.CloseElement();

                            // Account type values are plain strings, used both as the option value
                            // and as its visible text, so the bound field holds exactly the
                            // displayed word.
                            foreach (string option in AccountTypeOptions)
                            {

            __builder.OpenElement(285, "option");
            __builder.AddAttribute(286, "value", 
                                       option
                );
            __builder.AddAttribute(287, "b-56rlup6nb8");
            __builder.AddContent(288, 
                                       option
                );
            __builder.CloseElement();

                            }

            __builder.CloseElement();
            __builder.AddMarkupContent(289, "<small b-56rlup6nb8>Asset, liability, equity, revenue, or expense.</small>");
            __builder.CloseElement();

                }

                if (Uses(ParameterKind.SourceType))
                {

            __builder.OpenElement(290, "label");
            __builder.AddAttribute(291, "b-56rlup6nb8");
            __builder.AddContent(292, "Source type");
            __builder.OpenElement(293, "select");
            __builder.AddAttribute(294, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
                                          sourceType
            ));
            __builder.AddAttribute(295, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => sourceType = __value, sourceType));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(296, "b-56rlup6nb8");
            __builder.OpenElement(297, "option");
            __builder.AddAttribute(298, "value");
            __builder.AddAttribute(299, "b-56rlup6nb8");
            __builder.AddContent(300, "All source types");
            __builder.CloseElement();

                            foreach (string option in SourceTypeOptions)
                            {

            __builder.OpenElement(301, "option");
            __builder.AddAttribute(302, "value", 
                                       option
                );
            __builder.AddAttribute(303, "b-56rlup6nb8");
            __builder.AddContent(304, 
                                       option
                );
            __builder.CloseElement();

                            }

            __builder.CloseElement();
            __builder.AddMarkupContent(305, "<small b-56rlup6nb8>Operational origin of the journal or source record.</small>");
            __builder.CloseElement();

                }

                if (Uses(ParameterKind.Status))
                {

            __builder.OpenElement(306, "label");
            __builder.AddAttribute(307, "b-56rlup6nb8");
            __builder.AddContent(308, "Journal status");
            __builder.OpenElement(309, "select");
            __builder.AddAttribute(310, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
                                          status
            ));
            __builder.AddAttribute(311, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => status = __value, status));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(312, "b-56rlup6nb8");
            __builder.OpenElement(313, "option");
            __builder.AddAttribute(314, "value");
            __builder.AddAttribute(315, "b-56rlup6nb8");
            __builder.AddContent(316, "All statuses");
            __builder.CloseElement();

                            // The journal status list follows the same string pattern. The field
                            // status receives the chosen option's text directly.
                            foreach (string option in JournalStatusOptions)
                            {

            __builder.OpenElement(317, "option");
            __builder.AddAttribute(318, "value", 
                                       option
                );
            __builder.AddAttribute(319, "b-56rlup6nb8");
            __builder.AddContent(320, 
                                       option
                );
            __builder.CloseElement();

                            }

            __builder.CloseElement();
            __builder.AddMarkupContent(321, "<small b-56rlup6nb8>Posted, reversed, or configured workflow state.</small>");
            __builder.CloseElement();

                }

                if (Uses(ParameterKind.Student))
                {

            __builder.OpenElement(322, "label");
            __builder.AddAttribute(323, "b-56rlup6nb8");
            __builder.AddContent(324, "Student");
            __builder.OpenElement(325, "select");
            __builder.AddAttribute(326, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
                                          studentId
            ));
            // Student, like campus and account, binds an id. The "All students" option uses "0" as
            // its value.
            __builder.AddAttribute(327, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => studentId = __value, studentId));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(328, "b-56rlup6nb8");
            __builder.OpenElement(329, "option");
            __builder.AddAttribute(330, "value", "0");
            __builder.AddAttribute(331, "b-56rlup6nb8");
            __builder.AddContent(332, "All students");
            __builder.CloseElement();

                            foreach (LovOption option in StudentOptions)
                            {

            __builder.OpenElement(333, "option");
            __builder.AddAttribute(334, "value", 
                                       option.Id
                );
            __builder.AddAttribute(335, "b-56rlup6nb8");
            __builder.AddContent(336, 
                                       option.Name
                );
            __builder.CloseElement();

                            }

            __builder.CloseElement();
            __builder.AddMarkupContent(337, "<small b-56rlup6nb8>Student code and name from ledger activity.</small>");
            __builder.CloseElement();

                }

                if (Uses(ParameterKind.Grade))
                {

            __builder.OpenElement(338, "label");
            __builder.AddAttribute(339, "b-56rlup6nb8");
            __builder.AddContent(340, "Grade");
            __builder.OpenElement(341, "select");
            __builder.AddAttribute(342, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
                                          gradeLevelId
            ));
            // After storing the new grade, the binder resets sectionId to 0. A section chosen
            // under the previous grade is therefore not carried into a run for a different grade.
            __builder.AddAttribute(343, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter(__value => { gradeLevelId = __value; return Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.InvokeAsynchronousDelegate(() => { sectionId = 0; }); }, gradeLevelId), gradeLevelId));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(344, "b-56rlup6nb8");
            __builder.OpenElement(345, "option");
            __builder.AddAttribute(346, "value", "0");
            __builder.AddAttribute(347, "b-56rlup6nb8");
            __builder.AddContent(348, "All grades");
            __builder.CloseElement();

                            foreach (LovOption option in GradeOptions)
                            {

            __builder.OpenElement(349, "option");
            __builder.AddAttribute(350, "value", 
                                       option.Id
                );
            __builder.AddAttribute(351, "b-56rlup6nb8");
            __builder.AddContent(352, 
                                       option.Name
                );
            __builder.CloseElement();

                            }

            __builder.CloseElement();
            __builder.AddMarkupContent(353, "<small b-56rlup6nb8>Grade values follow the selected campus.</small>");
            __builder.CloseElement();

                }

                if (Uses(ParameterKind.Section))
                {

            __builder.OpenElement(354, "label");
            __builder.AddAttribute(355, "b-56rlup6nb8");
            __builder.AddContent(356, "Section");
            __builder.OpenElement(357, "select");
            // The section list is disabled until a grade above 0 is chosen. Together with the
            // reset above, this means a section is only picked after a grade is fixed.
            __builder.AddAttribute(358, "disabled", 
                               gradeLevelId <= 0
            );
            __builder.AddAttribute(359, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
                                                                             sectionId
            ));
            __builder.AddAttribute(360, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => sectionId = __value, sectionId));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(361, "b-56rlup6nb8");
            __builder.OpenElement(362, "option");
            __builder.AddAttribute(363, "value", "0");
            __builder.AddAttribute(364, "b-56rlup6nb8");
            __builder.AddContent(365, "All sections");
            __builder.CloseElement();

                            // SectionOptions is read on each render, so whatever it computes from
                            // the chosen grade appears as soon as the grade change re-renders.
                            foreach (LovOption option in SectionOptions)
                            {

            __builder.OpenElement(366, "option");
            __builder.AddAttribute(367, "value", 
                                       option.Id
                );
            __builder.AddAttribute(368, "b-56rlup6nb8");
            __builder.AddContent(369, 
                                       option.Name
                );
            __builder.CloseElement();

                            }

            __builder.CloseElement();
            __builder.AddMarkupContent(370, "<small b-56rlup6nb8>Select a grade first for section values.</small>");
            __builder.CloseElement();

                }

                if (Uses(ParameterKind.EntryType))
                {

            __builder.OpenElement(371, "label");
            __builder.AddAttribute(372, "b-56rlup6nb8");
            __builder.AddContent(373, "Ledger entry type");
            __builder.OpenElement(374, "select");
            __builder.AddAttribute(375, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
                                          entryType
            ));
            __builder.AddAttribute(376, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => entryType = __value, entryType));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(377, "b-56rlup6nb8");
            __builder.OpenElement(378, "option");
            __builder.AddAttribute(379, "value");
            __builder.AddAttribute(380, "b-56rlup6nb8");
            __builder.AddContent(381, "All entry types");
            __builder.CloseElement();

                            foreach (string option in EntryTypeOptions)
                            {

            __builder.OpenElement(382, "option");
            __builder.AddAttribute(383, "value", 
                                       option
                );
            __builder.AddAttribute(384, "b-56rlup6nb8");
            __builder.AddContent(385, 
                                       option
                );
            __builder.CloseElement();

                            }

            __builder.CloseElement();
            __builder.AddMarkupContent(386, "<small b-56rlup6nb8>Charge, payment, reversal, or configured entry type.</small>");
            __builder.CloseElement();

                }

                if (Uses(ParameterKind.EntityType))
                {

            __builder.OpenElement(387, "label");
            __builder.AddAttribute(388, "b-56rlup6nb8");
            __builder.AddContent(389, "Audit entity");
            __builder.OpenElement(390, "select");
            __builder.AddAttribute(391, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
                                          entityType
            ));
            // The audit entity select binds entityType as a plain string, with a catch-all option
            // that carries a bare value attribute.
            __builder.AddAttribute(392, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => entityType = __value, entityType));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(393, "b-56rlup6nb8");
            __builder.OpenElement(394, "option");
            __builder.AddAttribute(395, "value");
            __builder.AddAttribute(396, "b-56rlup6nb8");
            __builder.AddContent(397, "All entities");
            __builder.CloseElement();

                            foreach (string option in EntityTypeOptions)
                            {

            __builder.OpenElement(398, "option");
            __builder.AddAttribute(399, "value", 
                                       option
                );
            __builder.AddAttribute(400, "b-56rlup6nb8");
            __builder.AddContent(401, 
                                       option
                );
            __builder.CloseElement();

                            }

            __builder.CloseElement();
            __builder.AddMarkupContent(402, "<small b-56rlup6nb8>Finance entity recorded in the audit trail.</small>");
            __builder.CloseElement();

                }

                if (Uses(ParameterKind.Action))
                {

            __builder.OpenElement(403, "label");
            __builder.AddAttribute(404, "b-56rlup6nb8");
            __builder.AddContent(405, "Audit action");
            __builder.OpenElement(406, "select");
            __builder.AddAttribute(407, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
                                          actionName
            ));
            __builder.AddAttribute(408, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => actionName = __value, actionName));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(409, "b-56rlup6nb8");
            __builder.OpenElement(410, "option");
            __builder.AddAttribute(411, "value");
            __builder.AddAttribute(412, "b-56rlup6nb8");
            __builder.AddContent(413, "All actions");
            __builder.CloseElement();

                            foreach (string option in ActionOptions)
                            {

            __builder.OpenElement(414, "option");
            __builder.AddAttribute(415, "value", 
                                       option
                );
            __builder.AddAttribute(416, "b-56rlup6nb8");
            __builder.AddContent(417, 
                                       option
                );
            __builder.CloseElement();

                            }

            __builder.CloseElement();
            __builder.AddMarkupContent(418, "<small b-56rlup6nb8>Recorded finance action list of values.</small>");
            __builder.CloseElement();

                }

                if (Uses(ParameterKind.PostingStatus))
                {

            __builder.OpenElement(419, "label");
            __builder.AddAttribute(420, "b-56rlup6nb8");
            __builder.AddContent(421, "Posting status");
            __builder.OpenElement(422, "select");
            __builder.AddAttribute(423, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
                                          postingStatus
            ));
            // Posting status uses the same string binding pattern as the other string-valued
            // filters.
            __builder.AddAttribute(424, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => postingStatus = __value, postingStatus));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(425, "b-56rlup6nb8");
            __builder.OpenElement(426, "option");
            __builder.AddAttribute(427, "value");
            __builder.AddAttribute(428, "b-56rlup6nb8");
            __builder.AddContent(429, "All posting states");
            __builder.CloseElement();

                            foreach (string option in PostingStatusOptions)
                            {

            __builder.OpenElement(430, "option");
            __builder.AddAttribute(431, "value", 
                                       option
                );
            __builder.AddAttribute(432, "b-56rlup6nb8");
            __builder.AddContent(433, 
                                       option
                );
            __builder.CloseElement();

                            }

            __builder.CloseElement();
            __builder.AddMarkupContent(434, "<small b-56rlup6nb8>Posted or unposted operational source records.</small>");
            __builder.CloseElement();

                }

                if (Uses(ParameterKind.DateRange))
                {

            __builder.OpenElement(435, "label");
            __builder.AddAttribute(436, "b-56rlup6nb8");
            __builder.AddContent(437, "From date");
            __builder.OpenElement(438, "input");
            __builder.AddAttribute(439, "type", "date");
            // Date inputs exchange values as "yyyy-MM-dd". Formatting and parsing with the
            // invariant culture keeps that format regardless of the user's locale, which a
            // culture-specific format could break.
            __builder.AddAttribute(440, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
                                          fromDate, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture
            ));
            // The from and to dates are bound independently, and nothing here compares them. Any
            // check that the range is in order has to happen when the report runs.
            __builder.AddAttribute(441, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => fromDate = __value, fromDate, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(442, "b-56rlup6nb8");
            __builder.CloseElement();
            __builder.AddMarkupContent(443, "<small b-56rlup6nb8>Inclusive accounting start date.</small>");
            __builder.CloseElement();
            __builder.OpenElement(444, "label");
            __builder.AddAttribute(445, "b-56rlup6nb8");
            __builder.AddContent(446, "To date");
            __builder.OpenElement(447, "input");
            __builder.AddAttribute(448, "type", "date");
            __builder.AddAttribute(449, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
                                          toDate, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture
            ));
            __builder.AddAttribute(450, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => toDate = __value, toDate, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(451, "b-56rlup6nb8");
            __builder.CloseElement();
            __builder.AddMarkupContent(452, "<small b-56rlup6nb8>Inclusive accounting end date.</small>");
            __builder.CloseElement();

                }

                if (Uses(ParameterKind.Threshold))
                {

            __builder.OpenElement(453, "label");
            __builder.AddAttribute(454, "b-56rlup6nb8");
            __builder.AddContent(455, "Threshold / top N");
            __builder.OpenElement(456, "input");
            __builder.AddAttribute(457, "type", "number");
            // min and max constrain the browser's spinner and form validation only. The onchange
            // binder stores whatever number the input yields, so the field can still receive
            // values outside this range.
            __builder.AddAttribute(458, "min", "1");
            __builder.AddAttribute(459, "max", "1000000000");
            __builder.AddAttribute(460, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
                                          threshold, System.Globalization.CultureInfo.InvariantCulture
            ));
            // Parsing with the invariant culture expects "." as the decimal separator, regardless
            // of the user's locale.
            __builder.AddAttribute(461, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => threshold = __value, threshold, System.Globalization.CultureInfo.InvariantCulture));
            __builder.SetUpdatesAttributeName("value");
            __builder.AddAttribute(462, "b-56rlup6nb8");
            __builder.CloseElement();
            __builder.AddMarkupContent(463, "<small b-56rlup6nb8>Controls amount limits, variances, or result count.</small>");
            __builder.CloseElement();

                }

            __builder.CloseElement();

                // The error block shows only when parameterError has visible text. Null, empty or
                // whitespace-only messages are all hidden.
                if (!string.IsNullOrWhiteSpace(parameterError))
                {

            __builder.OpenElement(464, "div");
            __builder.AddAttribute(465, "class", "parameter-error");
            __builder.AddAttribute(466, "b-56rlup6nb8");
            __builder.AddMarkupContent(467, "<i class=\"bi bi-exclamation-circle\" b-56rlup6nb8></i>");
            __builder.AddContent(468, 
                                parameterError
            );
            __builder.CloseElement();

                }

            __builder.OpenElement(469, "footer");
            __builder.AddAttribute(470, "b-56rlup6nb8");
            __builder.OpenElement(471, "button");
            __builder.AddAttribute(472, "class", "cancel");
            __builder.AddAttribute(473, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseParameters));
            __builder.AddAttribute(474, "b-56rlup6nb8");
            __builder.AddContent(475, "Cancel");
            __builder.CloseElement();
            __builder.OpenElement(476, "button");
            __builder.AddAttribute(477, "class", "run");
            // RunReportAsync is awaited through the EventCallback, so the component re-renders
            // once the run finishes and the new result or parameterError appears.
            __builder.AddAttribute(478, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
                       RunReportAsync
            ));
            // Disabling the button while isRunning is true blocks a second click from starting an
            // overlapping run, as long as isRunning is set before the first await.
            __builder.AddAttribute(479, "disabled", 
                           isRunning
            );
            __builder.AddAttribute(480, "b-56rlup6nb8");

                // While running, the icon becomes a spinner and the label below changes to
                // "Running...", giving the user visible feedback alongside the disabled state.
                if (isRunning)
                {

            __builder.AddMarkupContent(481, "<span class=\"spinner\" b-56rlup6nb8></span>");

                }
                else
                {

            __builder.AddMarkupContent(482, "<i class=\"bi bi-play-fill\" b-56rlup6nb8></i>");

                }

            __builder.AddContent(483, isRunning ? "Running..." : "Run report");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();

    }
        }
    }
}
