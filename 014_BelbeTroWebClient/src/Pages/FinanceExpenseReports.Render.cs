/*
 * Builds the expense reports page for a Blazor component, reading state held by the other parts of
 * the partial class and wiring browser events back to its handlers. Inside the main element,
 * exactly one of a loading panel, a sign-in notice, an access notice or the report catalog is
 * shown, tested in that order. Once the page is ready, the catalog lists FilteredReports grouped
 * by category, and clicking a report calls OpenParameters. A parameter dialog is rendered after
 * the main element whenever selectedReport is set, and its Run button calls RunReportAsync. When
 * result is not null, export and print buttons and a report sheet appear below the catalog.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages;

public partial class FinanceExpenseReports : ComponentBase
{
    /// <summary>
    /// Each call adds frames tagged with a sequence number, and Blazor compares renders by these
    /// numbers, so each number stays tied to its place in the code and rises through the method.
    /// Inside loops the same numbers repeat on purpose, one set per iteration. Every OpenElement or
    /// OpenComponent must be matched by its close call before the method returns. The output has
    /// three top-level parts: the page title, the main element, and the optional dialog that
    /// follows the early return.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // PageTitle sets the browser tab title. Its text is passed as a ChildContent render
        // fragment rather than as a string parameter.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Expense Reports")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        // All page content except the title and the parameter dialog sits inside this main
        // element, which is closed just before the dialog check.
        builder.OpenElement(4, "main");
        builder.AddAttribute(5, "class", "reports-page");
        builder.AddAttribute(6, "b-1f201dae9i");

        builder.OpenElement(7, "header");
        builder.AddAttribute(8, "class", "page-head screen-only");
        builder.AddAttribute(9, "b-1f201dae9i");
        builder.AddMarkupContent(10, "<div b-1f201dae9i><span b-1f201dae9i>Finance Expense Management</span><h1 b-1f201dae9i>Expense Reports</h1></div>\n        ");
        // NavLink renders the anchor back to the expense dashboard, and href is passed to it as a
        // component parameter.
        builder.OpenComponent<NavLink>(11);
        builder.AddComponentParameter(12, "href", "/finance/expenses");
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(link =>
            link.AddMarkupContent(14, "<i class=\"bi bi-arrow-left\" b-1f201dae9i></i> Expense dashboard")));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(15, "\n    ");

        // The module tabs sit outside the state branch below, so they render while loading, before
        // sign-in and without access as well.
        builder.OpenComponent<FinanceModuleTabs>(16);
        builder.CloseComponent();

        // The order of these checks matters. isLoading is tested first so the sign-in and access
        // notices do not appear while data is still loading. HasAccess is only consulted once
        // IsReady is true. Only the final else renders the catalog and any report result.
        if (isLoading)
        {
            builder.AddMarkupContent(17, "<section class=\"state-panel screen-only\" b-1f201dae9i><span class=\"spinner\" b-1f201dae9i></span> Loading expense reporting data...</section>");
        }
        else if (!IsReady)
        {
            builder.AddMarkupContent(18, "<section class=\"state-panel screen-only\" b-1f201dae9i>Sign in from Home to use Expense Reports.</section>");
        }
        else if (!HasAccess)
        {
            builder.AddMarkupContent(19, "<section class=\"state-panel screen-only\" b-1f201dae9i>You do not have access to Expense Reports.</section>");
        }
        else
        {
            builder.OpenElement(20, "section");
            builder.AddAttribute(21, "class", "catalog-head screen-only");
            builder.AddAttribute(22, "b-1f201dae9i");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "b-1f201dae9i");
            builder.AddMarkupContent(25, "<span b-1f201dae9i>Report catalog</span>");
            builder.AddMarkupContent(26, "<h2 b-1f201dae9i>Choose an expense report</h2>");
            builder.OpenElement(27, "p");
            builder.AddAttribute(28, "b-1f201dae9i");
            // Reports.Count is the size of the whole catalog, not of the filtered list, so this
            // number stays the same while the user types in the search box.
            builder.AddContent(29, Reports.Count);
            builder.AddContent(30, " reports with guided parameters and list-of-value controls.");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(31, "\n            ");
            builder.OpenElement(32, "label");
            builder.AddAttribute(33, "b-1f201dae9i");
            builder.AddMarkupContent(34, "<i class=\"bi bi-search\" b-1f201dae9i></i>");
            builder.OpenElement(35, "input");
            builder.AddAttribute(36, "placeholder", "Search reports");
            // This is a two-way binding to searchText. The value attribute is formatted from the
            // field, and the oninput binder writes the text back on every keystroke rather than on
            // change, so the grouped list below re-filters as the user types.
            // SetUpdatesAttributeName tells the renderer that this event updates the value
            // attribute, which keeps the DOM and the field in step.
            builder.AddAttribute(37, "value", BindConverter.FormatValue(searchText));
            builder.AddAttribute(38, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => searchText = value, searchText));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(39, "b-1f201dae9i");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(40, "\n        ");

            builder.OpenElement(41, "section");
            builder.AddAttribute(42, "class", "report-catalog screen-only");
            builder.AddAttribute(43, "b-1f201dae9i");
            // GroupBy keeps categories in the order each first appears in FilteredReports, and it
            // keeps reports within a group in their source order. When the filter matches nothing,
            // there are no groups and the section renders empty.
            foreach (var group in FilteredReports.GroupBy(report => report.Category))
            {
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "report-group");
                builder.AddAttribute(46, "b-1f201dae9i");
                builder.OpenElement(47, "header");
                builder.AddAttribute(48, "b-1f201dae9i");
                builder.OpenElement(49, "span");
                builder.AddAttribute(50, "b-1f201dae9i");
                builder.AddContent(51, group.Key);
                builder.CloseElement();
                builder.OpenElement(52, "small");
                builder.AddAttribute(53, "b-1f201dae9i");
                // This counts the matched reports in the category after filtering. For example, a
                // category with five reports, two of which match the search, shows "2 reports".
                builder.AddContent(54, group.Count());
                builder.AddContent(55, " reports");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "report-list");
                builder.AddAttribute(58, "b-1f201dae9i");
                foreach (var definition in group)
                {
                    builder.OpenElement(59, "button");
                    builder.AddAttribute(60, "class", "report-item");
                    // The lambda captures the foreach variable. In C# 5 and later each iteration
                    // gets its own variable, so every button opens its own definition rather than
                    // the last one in the group.
                    builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenParameters(definition)));
                    builder.AddAttribute(62, "b-1f201dae9i");
                    builder.OpenElement(63, "i");
                    // Icon is appended to the bi base class. For example, a value of bi-receipt
                    // yields the class "bi bi-receipt".
                    builder.AddAttribute(64, "class", "bi " + definition.Icon);
                    builder.AddAttribute(65, "b-1f201dae9i");
                    builder.CloseElement();
                    builder.OpenElement(66, "span");
                    builder.AddAttribute(67, "b-1f201dae9i");
                    builder.OpenElement(68, "strong");
                    builder.AddAttribute(69, "b-1f201dae9i");
                    builder.AddContent(70, definition.Name);
                    builder.CloseElement();
                    builder.OpenElement(71, "small");
                    builder.AddAttribute(72, "b-1f201dae9i");
                    builder.AddContent(73, definition.Description);
                    builder.CloseElement();
                    builder.OpenElement(74, "em");
                    builder.AddAttribute(75, "b-1f201dae9i");
                    // ParameterSummary supplies the short line shown under each report's
                    // description in the catalog.
                    builder.AddContent(76, ParameterSummary(definition));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(77, "<i class=\"bi bi-chevron-right\" b-1f201dae9i></i>");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // This check runs after the catalog section closes, so the no-match panel sits below
            // an empty catalog rather than inside it. FilteredReports is read again here,
            // separately from the GroupBy above.
            if (!FilteredReports.Any())
            {
                builder.AddMarkupContent(78, "<section class=\"state-panel screen-only\" b-1f201dae9i>No reports match your search.</section>");
            }

            // The result block appears only once a run has produced a result, and only inside the
            // ready branch. If the page stops being ready or loses access, the block is hidden
            // even though result is still set.
            if (result is not null)
            {
                builder.OpenElement(79, "section");
                builder.AddAttribute(80, "class", "report-actions screen-only");
                builder.AddAttribute(81, "b-1f201dae9i");
                builder.OpenElement(82, "div");
                builder.AddAttribute(83, "b-1f201dae9i");
                builder.OpenElement(84, "strong");
                builder.AddAttribute(85, "b-1f201dae9i");
                // The name comes from result.Definition, not from selectedReport. The heading
                // therefore keeps showing the report that was actually run, even after the dialog
                // is closed or another report is opened.
                builder.AddContent(86, result.Definition.Name);
                builder.CloseElement();
                builder.OpenElement(87, "span");
                builder.AddAttribute(88, "b-1f201dae9i");
                // This is the number of generated rows in the result, shown even when it is zero.
                builder.AddContent(89, result.Rows.Count);
                builder.AddContent(90, " rows generated");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(91, "div");
                builder.AddAttribute(92, "class", "action-buttons");
                builder.AddAttribute(93, "b-1f201dae9i");
                builder.OpenElement(94, "button");
                builder.AddAttribute(95, "class", "excel");
                // Both buttons pass method groups to EventCallback.Factory.Create, which accepts
                // Task-returning handlers. ComponentBase re-renders once the handler's task
                // completes.
                builder.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportToExcelAsync));
                builder.AddAttribute(97, "b-1f201dae9i");
                builder.AddMarkupContent(98, "<i class=\"bi bi-file-earmark-excel\" b-1f201dae9i></i> Export to Excel");
                builder.CloseElement();
                builder.OpenElement(99, "button");
                builder.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrintAsync));
                builder.AddAttribute(101, "b-1f201dae9i");
                builder.AddMarkupContent(102, "<i class=\"bi bi-printer\" b-1f201dae9i></i> Print report");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(103, "\n            ");

                // Unlike the page header, the catalog and the action bar, the sheet has no
                // screen-only class. It holds the branded header, run details, parameters, table
                // and footer that form the report document.
                builder.OpenElement(104, "article");
                builder.AddAttribute(105, "class", "report-sheet");
                builder.AddAttribute(106, "b-1f201dae9i");
                builder.OpenElement(107, "header");
                builder.AddAttribute(108, "class", "document-head");
                builder.AddAttribute(109, "b-1f201dae9i");
                // SchoolBrand receives its CSS class and subtitle as component parameters rather
                // than as HTML attributes.
                builder.OpenComponent<SchoolBrand>(110);
                builder.AddComponentParameter(111, "Class", "document");
                builder.AddComponentParameter(112, "Subtitle", "Expense Management Reports");
                builder.CloseComponent();
                builder.OpenElement(113, "div");
                builder.AddAttribute(114, "class", "report-title");
                builder.AddAttribute(115, "b-1f201dae9i");
                builder.AddMarkupContent(116, "<span b-1f201dae9i>Finance Expense Management</span>");
                builder.OpenElement(117, "h1");
                builder.AddAttribute(118, "b-1f201dae9i");
                builder.AddContent(119, result.Definition.Name);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(120, "div");
                builder.AddAttribute(121, "class", "run-meta");
                builder.AddAttribute(122, "b-1f201dae9i");
                builder.OpenElement(123, "span");
                builder.AddAttribute(124, "b-1f201dae9i");
                builder.AddContent(125, "Run date");
                builder.OpenElement(126, "strong");
                builder.AddAttribute(127, "b-1f201dae9i");
                // No format provider is given, so the current culture supplies the month name. "dd
                // MMM yyyy" produces a two-digit day, an abbreviated month and a four-digit year.
                builder.AddContent(128, result.RunAt.ToString("dd MMM yyyy"));
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(129, "span");
                builder.AddAttribute(130, "b-1f201dae9i");
                builder.AddContent(131, "Run time");
                builder.OpenElement(132, "strong");
                builder.AddAttribute(133, "b-1f201dae9i");
                // "hh:mm tt" uses a 12-hour clock with the culture's AM/PM designator. For
                // example, a run at 14:05 shows as 02:05 PM under an English culture.
                builder.AddContent(134, result.RunAt.ToString("hh:mm tt"));
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(135, "span");
                builder.AddAttribute(136, "b-1f201dae9i");
                builder.AddContent(137, "Run by");
                builder.OpenElement(138, "strong");
                builder.AddAttribute(139, "b-1f201dae9i");
                // RunBy is a member of the component itself rather than a field of result.
                builder.AddContent(140, RunBy);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(141, "\n                ");

                builder.OpenElement(142, "section");
                builder.AddAttribute(143, "class", "parameter-summary");
                builder.AddAttribute(144, "b-1f201dae9i");
                // One label and value pair is rendered for each entry in result.Parameters. This
                // echoes the filters the run used, so the sheet shows what produced it.
                foreach (var parameter in result.Parameters)
                {
                    builder.OpenElement(145, "div");
                    builder.AddAttribute(146, "b-1f201dae9i");
                    builder.OpenElement(147, "span");
                    builder.AddAttribute(148, "b-1f201dae9i");
                    builder.AddContent(149, parameter.Label);
                    builder.CloseElement();
                    builder.OpenElement(150, "strong");
                    builder.AddAttribute(151, "b-1f201dae9i");
                    builder.AddContent(152, parameter.Value);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();

                // A run with no rows still shows the sheet header, parameter summary and footer,
                // with a message in place of the table.
                if (result.Rows.Count == 0)
                {
                    builder.AddMarkupContent(153, "<div class=\"empty-report\" b-1f201dae9i>No expense records matched the selected parameters.</div>");
                }
                else
                {
                    builder.OpenElement(154, "div");
                    builder.AddAttribute(155, "class", "report-table-wrap");
                    builder.AddAttribute(156, "b-1f201dae9i");
                    builder.OpenElement(157, "table");
                    builder.AddAttribute(158, "b-1f201dae9i");
                    builder.OpenElement(159, "thead");
                    builder.AddAttribute(160, "b-1f201dae9i");
                    builder.OpenElement(161, "tr");
                    builder.AddAttribute(162, "b-1f201dae9i");
                    // Header cells come from the definition's Columns, and body cells come from
                    // each row's Cells. They line up by position only.
                    foreach (var column in result.Definition.Columns)
                    {
                        builder.OpenElement(163, "th");
                        builder.AddAttribute(164, "b-1f201dae9i");
                        builder.AddContent(165, column);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(166, "tbody");
                    builder.AddAttribute(167, "b-1f201dae9i");
                    foreach (var row in result.Rows)
                    {
                        builder.OpenElement(168, "tr");
                        builder.AddAttribute(169, "b-1f201dae9i");
                        foreach (var cell in row.Cells)
                        {
                            builder.OpenElement(170, "td");
                            // For a non-numeric cell the class value is null, and Blazor leaves
                            // out an element attribute whose string value is null. Only numeric
                            // cells therefore get class="numeric".
                            builder.AddAttribute(171, "class", cell.IsNumeric ? "numeric" : null);
                            builder.AddAttribute(172, "b-1f201dae9i");
                            builder.AddContent(173, cell.Value);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.OpenElement(174, "footer");
                builder.AddAttribute(175, "b-1f201dae9i");
                builder.AddMarkupContent(176, "<span b-1f201dae9i>Generated from authorized BelbeTros365 expense records</span>");
                builder.OpenElement(177, "span");
                builder.AddAttribute(178, "b-1f201dae9i");
                // SourceNote is shown next to the fixed source line in the sheet footer.
                builder.AddContent(179, result.SourceNote);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        // This closes the main element. Everything after this point belongs to the parameter
        // dialog, which is rendered outside main.
        builder.CloseElement();

        // When no report is selected, there is no dialog. Returning here works only because every
        // element opened above has already been closed.
        if (selectedReport is null) return;

        builder.OpenElement(180, "div");
        builder.AddAttribute(181, "class", "modal-backdrop screen-only");
        // Clicking the backdrop closes the dialog through CloseParameters.
        builder.AddAttribute(182, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseParameters));
        builder.AddAttribute(183, "b-1f201dae9i");
        builder.OpenElement(184, "section");
        builder.AddAttribute(185, "class", "parameter-dialog");
        builder.AddAttribute(186, "role", "dialog");
        builder.AddAttribute(187, "aria-modal", "true");
        // aria-labelledby must match the id given to the h2 below. If one is renamed without the
        // other, the dialog loses its accessible name.
        builder.AddAttribute(188, "aria-labelledby", "expense-report-dialog-title");
        // This stops click events on the dialog from bubbling to the backdrop. Without it, any
        // click inside the form, including on its selects and inputs, would reach the backdrop
        // handler and close the dialog.
        builder.AddEventStopPropagationAttribute(189, "onclick", true);
        builder.AddAttribute(190, "b-1f201dae9i");

        builder.OpenElement(191, "header");
        builder.AddAttribute(192, "b-1f201dae9i");
        builder.OpenElement(193, "div");
        builder.AddAttribute(194, "b-1f201dae9i");
        builder.OpenElement(195, "span");
        builder.AddAttribute(196, "b-1f201dae9i");
        builder.AddContent(197, selectedReport.Category);
        builder.CloseElement();
        builder.OpenElement(198, "h2");
        builder.AddAttribute(199, "id", "expense-report-dialog-title");
        builder.AddAttribute(200, "b-1f201dae9i");
        builder.AddContent(201, selectedReport.Name);
        builder.CloseElement();
        builder.OpenElement(202, "p");
        builder.AddAttribute(203, "b-1f201dae9i");
        builder.AddContent(204, selectedReport.Description);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(205, "button");
        builder.AddAttribute(206, "title", "Close");
        // The close icon calls the same CloseParameters handler as the backdrop and the Cancel
        // button.
        builder.AddAttribute(207, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseParameters));
        builder.AddAttribute(208, "b-1f201dae9i");
        builder.AddMarkupContent(209, "<i class=\"bi bi-x-lg\" b-1f201dae9i></i>");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(210, "\n        ");

        builder.OpenElement(211, "div");
        builder.AddAttribute(212, "class", "parameter-help");
        builder.AddAttribute(213, "b-1f201dae9i");
        builder.AddMarkupContent(214, "<i class=\"bi bi-lightbulb\" b-1f201dae9i></i>");
        builder.OpenElement(215, "span");
        builder.AddAttribute(216, "b-1f201dae9i");
        builder.AddMarkupContent(217, "<strong b-1f201dae9i>Report hint</strong>");
        // The hint text comes from the selected report definition and is shown above the parameter
        // fields.
        builder.AddContent(218, selectedReport.Hint);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(219, "\n        ");

        builder.OpenElement(220, "div");
        builder.AddAttribute(221, "class", "parameter-grid");
        builder.AddAttribute(222, "b-1f201dae9i");

        // Each control renders only when Uses returns true for that parameter kind. The controls
        // appear in this fixed order, whatever order the report lists its parameters in.
        if (Uses(ParameterKind.Campus))
        {
            builder.OpenElement(223, "label");
            builder.AddAttribute(224, "b-1f201dae9i");
            builder.AddContent(225, "Campus");
            builder.OpenElement(226, "select");
            // Id-based filters bind long fields. The leading option carries "0" for all campuses,
            // and the binder parses the chosen option's string value back into a long.
            builder.AddAttribute(227, "value", BindConverter.FormatValue(campusId));
            builder.AddAttribute(228, "onchange", EventCallback.Factory.CreateBinder(this, (long value) => campusId = value, campusId));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(229, "b-1f201dae9i");
            builder.OpenElement(230, "option");
            builder.AddAttribute(231, "value", "0");
            builder.AddAttribute(232, "b-1f201dae9i");
            builder.AddContent(233, "All accessible campuses");
            builder.CloseElement();
            // Each option's value is its Id and its label is its Name, so the select shows names
            // but binds ids.
            foreach (var option in CampusOptions)
            {
                builder.OpenElement(234, "option");
                builder.AddAttribute(235, "value", option.Id);
                builder.AddAttribute(236, "b-1f201dae9i");
                builder.AddContent(237, option.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(238, "<small b-1f201dae9i>Only campuses available to your account are listed.</small>");
            builder.CloseElement();
        }

        if (Uses(ParameterKind.Category))
        {
            builder.OpenElement(239, "label");
            builder.AddAttribute(240, "b-1f201dae9i");
            builder.AddContent(241, "Expense category");
            builder.OpenElement(242, "select");
            // Category follows the campus pattern: a long id, with "0" as the all-categories
            // choice.
            builder.AddAttribute(243, "value", BindConverter.FormatValue(categoryId));
            builder.AddAttribute(244, "onchange", EventCallback.Factory.CreateBinder(this, (long value) => categoryId = value, categoryId));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(245, "b-1f201dae9i");
            builder.OpenElement(246, "option");
            builder.AddAttribute(247, "value", "0");
            builder.AddAttribute(248, "b-1f201dae9i");
            builder.AddContent(249, "All categories");
            builder.CloseElement();
            foreach (var option in CategoryOptions)
            {
                builder.OpenElement(250, "option");
                builder.AddAttribute(251, "value", option.Id);
                builder.AddAttribute(252, "b-1f201dae9i");
                builder.AddContent(253, option.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(254, "<small b-1f201dae9i>Configured expense category list of values.</small>");
            builder.CloseElement();
        }

        if (Uses(ParameterKind.Vendor))
        {
            builder.OpenElement(255, "label");
            builder.AddAttribute(256, "b-1f201dae9i");
            builder.AddContent(257, "Vendor");
            builder.OpenElement(258, "select");
            builder.AddAttribute(259, "value", BindConverter.FormatValue(vendorName));
            builder.AddAttribute(260, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => vendorName = value, vendorName));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(261, "b-1f201dae9i");
            builder.OpenElement(262, "option");
            // AddAttribute with only a name adds a true-valued attribute, which the browser
            // receives as an empty value attribute. Choosing "All vendors" therefore sets
            // vendorName to an empty string. Text-valued filters use this empty value for "all",
            // while id-valued filters use "0".
            builder.AddAttribute(263, "value");
            builder.AddAttribute(264, "b-1f201dae9i");
            builder.AddContent(265, "All vendors");
            builder.CloseElement();
            foreach (var vendor in VendorOptions)
            {
                builder.OpenElement(266, "option");
                // Each vendor string is both the option value and its label, so vendorName holds
                // the displayed text itself.
                builder.AddAttribute(267, "value", vendor);
                builder.AddAttribute(268, "b-1f201dae9i");
                builder.AddContent(269, vendor);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(270, "<small b-1f201dae9i>Distinct vendors from accessible expense activity.</small>");
            builder.CloseElement();
        }

        if (Uses(ParameterKind.PaymentMode))
        {
            builder.OpenElement(271, "label");
            builder.AddAttribute(272, "b-1f201dae9i");
            builder.AddContent(273, "Payment mode");
            builder.OpenElement(274, "select");
            builder.AddAttribute(275, "value", BindConverter.FormatValue(paymentMode));
            // Payment mode follows the vendor pattern: plain strings, with an empty value for all
            // modes.
            builder.AddAttribute(276, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => paymentMode = value, paymentMode));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(277, "b-1f201dae9i");
            builder.OpenElement(278, "option");
            builder.AddAttribute(279, "value");
            builder.AddAttribute(280, "b-1f201dae9i");
            builder.AddContent(281, "All payment modes");
            builder.CloseElement();
            foreach (var mode in PaymentModeOptions)
            {
                builder.OpenElement(282, "option");
                builder.AddAttribute(283, "value", mode);
                builder.AddAttribute(284, "b-1f201dae9i");
                builder.AddContent(285, mode);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(286, "<small b-1f201dae9i>Cash, bank, and configured payment channels.</small>");
            builder.CloseElement();
        }

        if (Uses(ParameterKind.Status))
        {
            builder.OpenElement(287, "label");
            builder.AddAttribute(288, "b-1f201dae9i");
            builder.AddContent(289, "Workflow status");
            builder.OpenElement(290, "select");
            builder.AddAttribute(291, "value", BindConverter.FormatValue(status));
            // Status follows the same string pattern, with an empty value meaning all statuses.
            builder.AddAttribute(292, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => status = value, status));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(293, "b-1f201dae9i");
            builder.OpenElement(294, "option");
            builder.AddAttribute(295, "value");
            builder.AddAttribute(296, "b-1f201dae9i");
            builder.AddContent(297, "All statuses");
            builder.CloseElement();
            foreach (var option in StatusOptions)
            {
                builder.OpenElement(298, "option");
                builder.AddAttribute(299, "value", option);
                builder.AddAttribute(300, "b-1f201dae9i");
                builder.AddContent(301, option);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(302, "<small b-1f201dae9i>Approval, journal, or posting state used by this report.</small>");
            builder.CloseElement();
        }

        if (Uses(ParameterKind.Policy))
        {
            builder.OpenElement(303, "label");
            builder.AddAttribute(304, "b-1f201dae9i");
            builder.AddContent(305, "Approval policy");
            builder.OpenElement(306, "select");
            builder.AddAttribute(307, "value", BindConverter.FormatValue(policyId));
            // Policy uses the long id pattern, with "0" for all policies.
            builder.AddAttribute(308, "onchange", EventCallback.Factory.CreateBinder(this, (long value) => policyId = value, policyId));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(309, "b-1f201dae9i");
            builder.OpenElement(310, "option");
            builder.AddAttribute(311, "value", "0");
            builder.AddAttribute(312, "b-1f201dae9i");
            builder.AddContent(313, "All policies");
            builder.CloseElement();
            foreach (var option in PolicyOptions)
            {
                builder.OpenElement(314, "option");
                builder.AddAttribute(315, "value", option.Id);
                builder.AddAttribute(316, "b-1f201dae9i");
                builder.AddContent(317, option.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(318, "<small b-1f201dae9i>Expense approval policy list of values.</small>");
            builder.CloseElement();
        }

        if (Uses(ParameterKind.Account))
        {
            builder.OpenElement(319, "label");
            builder.AddAttribute(320, "b-1f201dae9i");
            builder.AddContent(321, "GL account");
            builder.OpenElement(322, "select");
            builder.AddAttribute(323, "value", BindConverter.FormatValue(accountId));
            // The GL account uses the long id pattern, with "0" for all accounts.
            builder.AddAttribute(324, "onchange", EventCallback.Factory.CreateBinder(this, (long value) => accountId = value, accountId));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(325, "b-1f201dae9i");
            builder.OpenElement(326, "option");
            builder.AddAttribute(327, "value", "0");
            builder.AddAttribute(328, "b-1f201dae9i");
            builder.AddContent(329, "All accounts");
            builder.CloseElement();
            foreach (var option in AccountOptions)
            {
                builder.OpenElement(330, "option");
                builder.AddAttribute(331, "value", option.Id);
                builder.AddAttribute(332, "b-1f201dae9i");
                builder.AddContent(333, option.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(334, "<small b-1f201dae9i>Accounts used by expense journal lines.</small>");
            builder.CloseElement();
        }

        if (Uses(ParameterKind.Action))
        {
            builder.OpenElement(335, "label");
            builder.AddAttribute(336, "b-1f201dae9i");
            builder.AddContent(337, "Audit action");
            builder.OpenElement(338, "select");
            builder.AddAttribute(339, "value", BindConverter.FormatValue(actionName));
            // Audit action uses the string pattern, with an empty value for all actions.
            builder.AddAttribute(340, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => actionName = value, actionName));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(341, "b-1f201dae9i");
            builder.OpenElement(342, "option");
            builder.AddAttribute(343, "value");
            builder.AddAttribute(344, "b-1f201dae9i");
            builder.AddContent(345, "All actions");
            builder.CloseElement();
            foreach (var option in ActionOptions)
            {
                builder.OpenElement(346, "option");
                builder.AddAttribute(347, "value", option);
                builder.AddAttribute(348, "b-1f201dae9i");
                builder.AddContent(349, option);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(350, "<small b-1f201dae9i>Submitted, approved, rejected, returned, and other recorded actions.</small>");
            builder.CloseElement();
        }

        if (Uses(ParameterKind.DateRange))
        {
            builder.OpenElement(351, "label");
            builder.AddAttribute(352, "b-1f201dae9i");
            builder.AddContent(353, "From date");
            builder.OpenElement(354, "input");
            builder.AddAttribute(355, "type", "date");
            // Date inputs exchange values as yyyy-MM-dd whatever the user's locale. Formatting and
            // parsing both use that pattern with the invariant culture, so the browser's value
            // parses back into the DateOnly field.
            builder.AddAttribute(356, "value", BindConverter.FormatValue(fromDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.AddAttribute(357, "onchange", EventCallback.Factory.CreateBinder(this, (DateOnly value) => fromDate = value, fromDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(358, "b-1f201dae9i");
            builder.CloseElement();
            builder.AddMarkupContent(359, "<small b-1f201dae9i>Inclusive start date.</small>");
            builder.CloseElement();

            builder.OpenElement(360, "label");
            builder.AddAttribute(361, "b-1f201dae9i");
            builder.AddContent(362, "To date");
            builder.OpenElement(363, "input");
            builder.AddAttribute(364, "type", "date");
            builder.AddAttribute(365, "value", BindConverter.FormatValue(toDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            // The To date input binds toDate with the same pattern and culture as the From date
            // input.
            builder.AddAttribute(366, "onchange", EventCallback.Factory.CreateBinder(this, (DateOnly value) => toDate = value, toDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(367, "b-1f201dae9i");
            builder.CloseElement();
            builder.AddMarkupContent(368, "<small b-1f201dae9i>Inclusive end date.</small>");
            builder.CloseElement();
        }

        if (Uses(ParameterKind.Threshold))
        {
            builder.OpenElement(369, "label");
            builder.AddAttribute(370, "b-1f201dae9i");
            builder.AddContent(371, "Threshold / top N");
            builder.OpenElement(372, "input");
            builder.AddAttribute(373, "type", "number");
            // min and max only guide the browser's stepper and validation. The binder still
            // assigns any decimal the input parses to, so these limits are not applied by this
            // binding.
            builder.AddAttribute(374, "min", "1");
            builder.AddAttribute(375, "max", "1000000000");
            // The invariant culture is used because number inputs use a dot as the decimal
            // separator. For example, 1500.5 formats and parses the same even under a culture that
            // writes 1500,5.
            builder.AddAttribute(376, "value", BindConverter.FormatValue(threshold, CultureInfo.InvariantCulture));
            builder.AddAttribute(377, "onchange", EventCallback.Factory.CreateBinder(this, (decimal value) => threshold = value, threshold, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(378, "b-1f201dae9i");
            builder.CloseElement();
            builder.AddMarkupContent(379, "<small b-1f201dae9i>Controls amount, days, concentration, line count, or result count.</small>");
            builder.CloseElement();
        }

        // This closes the parameter grid, so the error line and the buttons sit below all the
        // fields.
        builder.CloseElement();

        // parameterError is shown only when it holds text other than whitespace. It sits between
        // the fields and the footer buttons.
        if (!string.IsNullOrWhiteSpace(parameterError))
        {
            builder.OpenElement(380, "div");
            builder.AddAttribute(381, "class", "parameter-error");
            builder.AddAttribute(382, "b-1f201dae9i");
            builder.AddMarkupContent(383, "<i class=\"bi bi-exclamation-circle\" b-1f201dae9i></i>");
            builder.AddContent(384, parameterError);
            builder.CloseElement();
        }

        builder.OpenElement(385, "footer");
        builder.AddAttribute(386, "b-1f201dae9i");
        builder.OpenElement(387, "button");
        builder.AddAttribute(388, "class", "cancel");
        // Cancel is the third way to call CloseParameters, after the backdrop and the close icon.
        builder.AddAttribute(389, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseParameters));
        builder.AddAttribute(390, "b-1f201dae9i");
        builder.AddContent(391, "Cancel");
        builder.CloseElement();
        builder.OpenElement(392, "button");
        builder.AddAttribute(393, "class", "run");
        builder.AddAttribute(394, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RunReportAsync));
        // Blazor writes the disabled attribute when isRunning is true and leaves it out when
        // false. The Run button therefore cannot be clicked again while a run is in progress.
        builder.AddAttribute(395, "disabled", isRunning);
        builder.AddAttribute(396, "b-1f201dae9i");
        // The same flag swaps the play icon for a spinner.
        if (isRunning)
        {
            builder.AddMarkupContent(397, "<span class=\"spinner\" b-1f201dae9i></span>");
        }
        else
        {
            builder.AddMarkupContent(398, "<i class=\"bi bi-play-fill\" b-1f201dae9i></i>");
        }
        // The label follows the same flag, switching between "Running..." and "Run report".
        builder.AddContent(399, isRunning ? "Running..." : "Run report");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        // This closes the backdrop, which is the outermost element of the dialog.
        builder.CloseElement();
    }
}
