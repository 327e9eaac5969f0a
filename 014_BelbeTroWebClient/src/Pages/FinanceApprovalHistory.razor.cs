/*
 * Renders the approval history page: a client-side paged table of approval requests, plus a detail
 * panel that shows one request's decision timeline. The render tree is built by hand in
 * BuildRenderTree. Data is loaded once, in OnAfterRenderAsync after the first render, by
 * initializing ApiClient and then fetching the history only when HasAccess is true. The whole list
 * is kept in requests, and PagedRequests slices it using the shared currentPage and pageSize
 * fields, which the page-size select and the pager buttons change. The eye button in a row calls
 * ShowAsync to fill detail, which makes the panel appear; Close clears it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BelbeTro.Web.Client.Pages;

/// <summary>
/// HasAccess checks the same path string literally, so a change to this route also needs a change
/// there.
/// </summary>
[Route("/finance/approvals/history")]
public class FinanceApprovalHistory : ComponentBase
{
    /// <summary>
    /// Supplies both the session that HasAccess reads and the calls that fetch the history and a
    /// single request.
    /// </summary>
    [Inject]
    BelbeTroApiClient ApiClient
    {
        get;
        set;
    } = default!;

    /// <summary>
    /// Set before the first await in OnAfterRenderAsync, so the initialize-and-load sequence cannot
    /// start a second time for this instance.
    /// </summary>
    bool initialized;
    /// <summary>
    /// Starts as an empty array, so until the load finishes the table shows the "No approval
    /// history" row and the pager reads 0 to 0 of 0; there is no separate loading state.
    /// </summary>
    IReadOnlyCollection<ApprovalRequestResponse> requests = Array.Empty<ApprovalRequestResponse>();
    /// <summary>
    /// Default of 20 matches one of the select's options; currentPage is 1-based.
    /// </summary>
    int pageSize = 20;
    int currentPage = 1;
    /// <summary>
    /// While null, the detail section is not rendered; a non-null value comes from ShowAsync.
    /// </summary>
    ApprovalRequestHistoryResponse? detail;
    /// <summary>
    /// Example: with currentPage 3 and pageSize 20 it skips 40 and yields rows 41 to 60; a page
    /// past the end yields nothing.
    /// </summary>
    IEnumerable<ApprovalRequestResponse> PagedRequests => requests.Skip((currentPage - 1) * pageSize).Take(pageSize);
    /// <summary>
    /// Computed on every read from the current ApiClient.Session, not cached, so a render after
    /// initialization reflects the loaded roles and permissions.
    /// </summary>
    bool HasAccess => RoleAccessMatrix.CanAccessRoute(
        "/finance/approvals/history",
        ApiClient.Session?.Roles,
        ApiClient.Session?.Permissions);

    /// <summary>
    /// The sequence numbers are fixed literals that Blazor's diff uses to match frames between
    /// renders, so they must stay unique and increasing in source order; every row of the loop
    /// reuses the same numbers.
    /// </summary>
    protected override void BuildRenderTree(
        RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(
            0);
        builder.AddAttribute(
            1,
            "ChildContent",
            (RenderFragment)(titleBuilder => titleBuilder.AddContent(
                2,
                "Approval History")));
        builder.CloseComponent();
        builder.AddMarkupContent(
            3,
            "\n");
        builder.OpenElement(
            4,
            "main");
        builder.AddAttribute(
            5,
            "class",
            "finance-page");
        builder.AddMarkupContent(
            6,
            "<header class=\"finance-head\"><div><span>Finance · Approvals</span><h1>Approval History</h1></div></header>\n    ");
        builder.OpenComponent<FinanceModuleTabs>(
            7);
        builder.CloseComponent();

        // Without access, only the title, header and tabs render; nothing after the tabs does.
        if (!HasAccess)
        {
            builder.AddMarkupContent(
                8,
                "<section class=\"finance-state\">You do not have access to Finance approval history.</section>");
        }
        else
        {
            builder.OpenElement(
                9,
                "div");
            builder.AddAttribute(
                10,
                "class",
                "finance-table-wrap");
            builder.OpenElement(
                11,
                "label");
            builder.AddAttribute(
                12,
                "class",
                "entries-control");
            builder.AddContent(
                13,
                "Show ");
            builder.OpenElement(
                14,
                "select");
            // The value attribute and the onchange binder form a two-way binding. CreateBinder
            // parses the selected option's text into an int.
            builder.AddAttribute(
                15,
                "value",
                BindConverter.FormatValue(pageSize));
            builder.AddAttribute(
                16,
                "onchange",
                EventCallback.Factory.CreateBinder(
                    this,
                    (int value) =>
                    {
                        // The page is reset because the old page number may not fit the new size.
                        // Example: page 5 at 20 per page covers rows 81 to 100; at 100 per page it
                        // would skip 400 rows.
                        pageSize = value;
                        ResetPage();
                    },
                    pageSize));
            // Tells the renderer that onchange updates the value attribute, so the browser's
            // selection is not overwritten on re-render.
            builder.SetUpdatesAttributeName(
                "value");
            builder.OpenElement(
                17,
                "option");
            builder.AddContent(
                18,
                "10");
            builder.CloseElement();
            builder.OpenElement(
                19,
                "option");
            builder.AddContent(
                20,
                "20");
            builder.CloseElement();
            builder.OpenElement(
                21,
                "option");
            builder.AddContent(
                22,
                "50");
            builder.CloseElement();
            builder.OpenElement(
                23,
                "option");
            builder.AddContent(
                24,
                "100");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddContent(
                25,
                " entries");
            builder.CloseElement();

            builder.OpenElement(
                26,
                "table");
            builder.AddAttribute(
                27,
                "class",
                "finance-table");
            builder.AddMarkupContent(
                28,
                "<thead><tr><th>Request</th><th>Campus</th><th>Submitted by</th><th>Purpose</th><th>Amount</th><th>Status</th><th></th></tr></thead>");
            builder.OpenElement(
                29,
                "tbody");
            // Tests the whole list rather than the current page slice.
            if (requests.Count == 0)
            {
                builder.AddMarkupContent(
                    30,
                    "<tr><td colspan=\"7\">No approval history is available.</td></tr>");
            }
            else
            {
                // Each iteration's row is captured by its own button lambda, so every eye button
                // opens the request in its own row.
                foreach (var row in PagedRequests)
                {
                    builder.OpenElement(
                        31,
                        "tr");
                    builder.OpenElement(
                        32,
                        "td");
                    builder.AddContent(
                        33,
                        "#");
                    builder.AddContent(
                        34,
                        row.ApprovalRequestId);
                    builder.AddMarkupContent(
                        35,
                        "<br>");
                    builder.OpenElement(
                        36,
                        "small");
                    // Converted with ToLocalTime and shown as a two-digit day, abbreviated month,
                    // four-digit year and 24-hour time.
                    builder.AddContent(
                        37,
                        row.SubmittedAt.ToLocalTime().ToString("dd MMM yyyy HH:mm"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(
                        38,
                        "td");
                    builder.AddContent(
                        39,
                        row.CampusName);
                    builder.CloseElement();
                    builder.OpenElement(
                        40,
                        "td");
                    builder.AddContent(
                        41,
                        row.SubmittedBy);
                    builder.CloseElement();
                    builder.OpenElement(
                        42,
                        "td");
                    // The Purpose column falls back to WorkflowType when VendorName is null.
                    builder.AddContent(
                        43,
                        row.VendorName ?? row.WorkflowType);
                    builder.CloseElement();
                    builder.OpenElement(
                        44,
                        "td");
                    builder.AddContent(
                        45,
                        Money(row.Amount));
                    builder.CloseElement();
                    builder.OpenElement(
                        46,
                        "td");
                    builder.OpenElement(
                        47,
                        "span");
                    // The lowercased status is added as a second CSS class; for example,
                    // "Approved" yields "finance-status approved".
                    builder.AddAttribute(
                        48,
                        "class",
                        "finance-status " + row.Status.ToLowerInvariant());
                    builder.AddContent(
                        49,
                        row.Status);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(
                        50,
                        "td");
                    builder.OpenElement(
                        51,
                        "button");
                    // Blazor awaits the Task that ShowAsync returns and re-renders when it
                    // completes, which is how the detail panel appears without an explicit
                    // StateHasChanged.
                    builder.AddAttribute(
                        52,
                        "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(
                            this,
                            () => ShowAsync(row.ApprovalRequestId)));
                    builder.AddMarkupContent(
                        53,
                        "<i class=\"bi bi-eye\"></i>");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.CloseElement();
            // Given the count of the full list, not of the page, so the summary and the Next limit
            // cover all records.
            builder.AddContent(
                54,
                GridPager(requests.Count));
            builder.CloseElement();

            // The panel renders below the table for as long as detail is set; opening another row
            // replaces it.
            if (detail is not null)
            {
                builder.OpenElement(
                    55,
                    "section");
                builder.AddAttribute(
                    56,
                    "class",
                    "finance-decision");
                builder.OpenElement(
                    57,
                    "h2");
                builder.AddContent(
                    58,
                    "Request #");
                builder.AddContent(
                    59,
                    detail.Request.ApprovalRequestId);
                builder.CloseElement();
                builder.OpenElement(
                    60,
                    "p");
                builder.AddContent(
                    61,
                    detail.Request.Description);
                builder.CloseElement();
                // With no decisions yet, the current stage name is shown in place of a timeline.
                if (detail.Decisions.Count == 0)
                {
                    builder.OpenElement(
                        62,
                        "p");
                    builder.AddContent(
                        63,
                        "No decisions recorded yet. Current stage: ");
                    builder.AddContent(
                        64,
                        detail.Request.CurrentStageName);
                    builder.AddContent(
                        65,
                        ".");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(
                        66,
                        "ol");
                    builder.AddAttribute(
                        67,
                        "class",
                        "finance-timeline");
                    // Decisions are listed in the order the response returns them.
                    foreach (var entry in detail.Decisions)
                    {
                        builder.OpenElement(
                            68,
                            "li");
                        builder.OpenElement(
                            69,
                            "strong");
                        builder.AddContent(
                            70,
                            entry.StageName);
                        builder.AddMarkupContent(
                            71,
                            " · ");
                        builder.AddContent(
                            72,
                            entry.Decision);
                        builder.CloseElement();
                        builder.OpenElement(
                            73,
                            "span");
                        builder.AddContent(
                            74,
                            entry.DecidedBy);
                        builder.AddContent(
                            75,
                            " using ");
                        builder.AddContent(
                            76,
                            entry.PermissionKey);
                        builder.CloseElement();
                        builder.OpenElement(
                            77,
                            "small");
                        builder.AddContent(
                            78,
                            entry.DecidedAt.ToLocalTime().ToString("dd MMM yyyy HH:mm"));
                        builder.AddMarkupContent(
                            79,
                            " · ");
                        builder.AddContent(
                            80,
                            entry.Remarks);
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                }

                builder.OpenElement(
                    81,
                    "button");
                builder.AddAttribute(
                    82,
                    "class",
                    "secondary");
                builder.AddAttribute(
                    83,
                    "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(
                        this,
                        () =>
                        {
                            // Clearing detail removes the panel on the re-render that follows the
                            // event.
                            detail = null;
                        }));
                builder.AddContent(
                    84,
                    "Close");
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Loading runs after the first render, so the first paint shows the pre-load state.
    /// StateHasChanged is required because returning from OnAfterRenderAsync does not trigger a
    /// render by itself. Without access, requests stays empty.
    /// </summary>
    protected override async Task OnAfterRenderAsync(
        bool firstRender)
    {
        if (!firstRender || initialized)
        {
            return;
        }

        initialized = true;
        await ApiClient.InitializeAsync();
        if (HasAccess)
        {
            requests = await ApiClient.GetApprovalHistoryAsync();
        }

        StateHasChanged();
    }

    /// <summary>
    /// Replaces detail with the fetched history of the clicked request.
    /// </summary>
    async Task ShowAsync(
        long requestId)
    {
        detail = await ApiClient.GetApprovalRequestAsync(
            requestId);
    }

    void ResetPage()
    {
        currentPage = 1;
    }

    /// <summary>
    /// Rounds up and never returns less than 1. Example: 45 records at 20 per page gives 2.25,
    /// which rounds up to 3; 0 records gives 1.
    /// </summary>
    int PageCount(
        int total)
    {
        return Math.Max(
            1,
            (int)Math.Ceiling((double)total / pageSize));
    }

    /// <summary>
    /// Floors at page 1, matching the Previous button's disabled state.
    /// </summary>
    void PreviousPage()
    {
        currentPage = Math.Max(
            1,
            currentPage - 1);
    }

    /// <summary>
    /// Caps at the last page computed from the total captured at render time.
    /// </summary>
    void NextPage(
        int total)
    {
        currentPage = Math.Min(
            PageCount(total),
            currentPage + 1);
    }

    /// <summary>
    /// Returns a fragment that closes over total and reads currentPage and pageSize when it runs.
    /// Example: page 2, 20 per page, 45 total shows "21 to 40 of 45"; page 3 shows "41 to 45".
    /// </summary>
    RenderFragment GridPager(
        int total)
    {
        return builder =>
        {
            builder.OpenElement(
                85,
                "div");
            builder.AddAttribute(
                86,
                "class",
                "grid-pager");
            builder.OpenElement(
                87,
                "span");
            builder.AddContent(
                88,
                "Showing ");
            // The empty case is special-cased so that an empty list reads 0 rather than 1.
            builder.AddContent(
                89,
                total == 0
                    ? 0
                    : (currentPage - 1) * pageSize + 1);
            builder.AddContent(
                90,
                " to ");
            builder.AddContent(
                91,
                Math.Min(
                    currentPage * pageSize,
                    total));
            builder.AddContent(
                92,
                " of ");
            builder.AddContent(
                93,
                total);
            builder.AddContent(
                94,
                " records");
            builder.CloseElement();

            builder.OpenElement(
                95,
                "span");
            builder.AddAttribute(
                96,
                "class",
                "grid-pager-actions");
            builder.OpenElement(
                97,
                "button");
            builder.AddAttribute(
                98,
                "onclick",
                EventCallback.Factory.Create<
                    Microsoft.AspNetCore.Components.Web.MouseEventArgs>(
                        this,
                        PreviousPage));
            // A false boolean makes Blazor omit the disabled attribute, so the button becomes
            // clickable.
            builder.AddAttribute(
                99,
                "disabled",
                currentPage <= 1);
            builder.AddContent(
                100,
                "Previous");
            builder.CloseElement();
            builder.OpenElement(
                101,
                "span");
            builder.AddAttribute(
                102,
                "class",
                "grid-page-number");
            builder.AddContent(
                103,
                currentPage);
            builder.CloseElement();
            builder.OpenElement(
                104,
                "button");
            builder.AddAttribute(
                105,
                "onclick",
                EventCallback.Factory.Create<
                    Microsoft.AspNetCore.Components.Web.MouseEventArgs>(
                        this,
                        () => NextPage(total)));
            builder.AddAttribute(
                106,
                "disabled",
                currentPage >= PageCount(total));
            builder.AddContent(
                107,
                "Next");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        };
    }

    /// <summary>
    /// Formats with N2, giving two decimals and the current culture's group separators; for
    /// example, 1234.5 becomes "PKR 1,234.50" under a culture that groups with commas.
    /// </summary>
    static string Money(decimal value)
    {
        return $"PKR {value:N2}";
    }
}
