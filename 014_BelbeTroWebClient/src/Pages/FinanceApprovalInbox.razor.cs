/*
 * Shows the approval requests waiting for the current user's decision and lets the user approve,
 * reject or return each one with remarks. After the first render, OnAfterRenderAsync initializes
 * ApiClient, loads the inbox through LoadAsync when HasAccess is true, and then clears isLoading.
 * The row buttons only open the decision panel, through OpenDecision, which sets selected and
 * decision and clears remarks and message. Confirm runs SaveDecisionAsync, which sends the
 * decision and remarks, sets message and isError from the result, and on success closes the panel
 * and reloads the list. Paging is client-side over requests, and ClampPage keeps currentPage in
 * range when a reload shrinks the list.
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
/// HasAccess repeats this path as a string, so the two must change together.
/// </summary>
[Route("/finance/approvals")]
public class FinanceApprovalInbox : ComponentBase
{
    [Inject]
    BelbeTroApiClient ApiClient
    {
        get;
        set;
    } = default!;

    /// <summary>
    /// Set before the first await, so the initial load sequence runs only once for this instance.
    /// </summary>
    bool initialized;
    /// <summary>
    /// Starts true, so the first render shows "Loading assigned requests" rather than the
    /// empty-inbox row. It is cleared after the load attempt, whether or not the user has access.
    /// </summary>
    bool isLoading = true;
    /// <summary>
    /// True only while DecideApprovalAsync is awaited; the Confirm button is disabled during that
    /// time, which blocks a second submission.
    /// </summary>
    bool isSaving;
    /// <summary>
    /// Chooses the "error" or "success" class for the message banner; it is set from the save
    /// result alongside message.
    /// </summary>
    bool isError;
    /// <summary>
    /// A null or whitespace value hides the banner. OpenDecision clears it, so an earlier outcome
    /// disappears when a new decision is started.
    /// </summary>
    string? message;
    /// <summary>
    /// Holds the decision text that appears in the panel heading and on the Confirm button, and
    /// that is sent to the API. Only Approve, Reject and Return change it, to "Approved",
    /// "Rejected" or "Returned".
    /// </summary>
    string decision = "Approved";
    /// <summary>
    /// Bound to the textarea and reset to empty each time a decision is opened.
    /// </summary>
    string remarks = string.Empty;
    IReadOnlyCollection<ApprovalRequestResponse> requests = Array.Empty<ApprovalRequestResponse>();
    /// <summary>
    /// The row being decided. While it is non-null, the decision panel renders.
    /// </summary>
    ApprovalRequestResponse? selected;
    int pageSize = 20;
    int currentPage = 1;
    /// <summary>
    /// Example: with currentPage 2 and pageSize 50 it skips 50 and yields rows 51 to 100.
    /// </summary>
    IEnumerable<ApprovalRequestResponse> PagedRequests =>
        requests.Skip((currentPage - 1) * pageSize).Take(pageSize);
    /// <summary>
    /// Recomputed on each read from ApiClient.Session, so renders after initialization see the
    /// loaded roles and permissions.
    /// </summary>
    bool HasAccess => RoleAccessMatrix.CanAccessRoute(
        "/finance/approvals",
        ApiClient.Session?.Roles,
        ApiClient.Session?.Permissions);

    /// <summary>
    /// Sequence numbers are fixed literals used by Blazor's diff; keep them unique and increasing
    /// in source order. The row loop reuses the same numbers for each row.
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
                "Approval Inbox")));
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
            "<header class=\"finance-head\"><div><span>Finance · Approvals</span><h1>My Approval Inbox</h1></div></header>\n    ");
        builder.OpenComponent<FinanceModuleTabs>(
            7);
        builder.CloseComponent();

        // Access is checked before loading, so a user without access never sees the loading text
        // once the session rules are in place.
        if (!HasAccess)
        {
            builder.AddMarkupContent(
                8,
                "<section class=\"finance-state\">You do not hold a Finance approval permission.</section>");
        }
        else if (isLoading)
        {
            builder.AddMarkupContent(
                9,
                "<section class=\"finance-state\">Loading assigned requests...</section>");
        }
        else
        {
            builder.OpenElement(
                10,
                "div");
            builder.AddAttribute(
                11,
                "class",
                "finance-table-wrap");
            builder.OpenElement(
                12,
                "label");
            builder.AddAttribute(
                13,
                "class",
                "entries-control");
            builder.AddContent(
                14,
                "Show ");
            builder.OpenElement(
                15,
                "select");
            // The value attribute, the onchange binder and SetUpdatesAttributeName form a two-way
            // binding; CreateBinder parses the chosen option into an int.
            builder.AddAttribute(
                16,
                "value",
                BindConverter.FormatValue(pageSize));
            builder.AddAttribute(
                17,
                "onchange",
                EventCallback.Factory.CreateBinder(
                    this,
                    (int value) =>
                    {
                        // The page is reset to 1 so the old page number cannot point beyond the
                        // end under the new size.
                        pageSize = value;
                        ResetPage();
                    },
                    pageSize));
            builder.SetUpdatesAttributeName(
                "value");
            builder.OpenElement(
                18,
                "option");
            builder.AddContent(
                19,
                "10");
            builder.CloseElement();
            builder.OpenElement(
                20,
                "option");
            builder.AddContent(
                21,
                "20");
            builder.CloseElement();
            builder.OpenElement(
                22,
                "option");
            builder.AddContent(
                23,
                "50");
            builder.CloseElement();
            builder.OpenElement(
                24,
                "option");
            builder.AddContent(
                25,
                "100");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddContent(
                26,
                " entries");
            builder.CloseElement();

            builder.OpenElement(
                27,
                "table");
            builder.AddAttribute(
                28,
                "class",
                "finance-table");
            builder.AddMarkupContent(
                29,
                "<thead><tr><th>Request</th><th>Campus</th><th>Submitted by</th><th>Stage</th><th>Purpose</th><th>Amount</th><th>Decision</th></tr></thead>");
            builder.OpenElement(
                30,
                "tbody");
            // Tests the whole list, not the current page slice.
            if (requests.Count == 0)
            {
                builder.AddMarkupContent(
                    31,
                    "<tr><td colspan=\"7\">No requests currently require your decision.</td></tr>");
            }
            else
            {
                // Each row's Approve, Reject and Return lambdas capture that iteration's row.
                foreach (var row in PagedRequests)
                {
                    builder.OpenElement(
                        32,
                        "tr");
                    builder.OpenElement(
                        33,
                        "td");
                    builder.AddContent(
                        34,
                        "#");
                    builder.AddContent(
                        35,
                        row.ApprovalRequestId);
                    builder.AddMarkupContent(
                        36,
                        "<br>");
                    builder.OpenElement(
                        37,
                        "small");
                    // The date is shown without a year here, as day, abbreviated month and 24-hour
                    // time.
                    builder.AddContent(
                        38,
                        row.SubmittedAt.ToLocalTime().ToString("dd MMM HH:mm"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(
                        39,
                        "td");
                    builder.AddContent(
                        40,
                        row.CampusName);
                    builder.CloseElement();
                    builder.OpenElement(
                        41,
                        "td");
                    builder.AddContent(
                        42,
                        row.SubmittedBy);
                    builder.CloseElement();
                    builder.OpenElement(
                        43,
                        "td");
                    builder.AddContent(
                        44,
                        row.CurrentStageName);
                    builder.AddMarkupContent(
                        45,
                        "<br>");
                    builder.OpenElement(
                        46,
                        "small");
                    // The permission keys the stage requires are shown as one comma-separated
                    // line.
                    builder.AddContent(
                        47,
                        string.Join(
                            ", ",
                            row.RequiredPermissionKeys));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(
                        48,
                        "td");
                    builder.AddContent(
                        49,
                        row.VendorName ?? row.WorkflowType);
                    builder.AddMarkupContent(
                        50,
                        "<br>");
                    builder.OpenElement(
                        51,
                        "small");
                    builder.AddContent(
                        52,
                        row.Description);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(
                        53,
                        "td");
                    builder.AddContent(
                        54,
                        Money(row.Amount));
                    builder.CloseElement();
                    builder.OpenElement(
                        55,
                        "td");
                    builder.OpenElement(
                        56,
                        "button");
                    builder.AddAttribute(
                        57,
                        "class",
                        "approve");
                    // None of the three buttons calls the API; each one only opens the decision
                    // panel with a fixed decision value.
                    builder.AddAttribute(
                        58,
                        "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(
                            this,
                            () => Approve(row)));
                    builder.AddMarkupContent(
                        59,
                        "<i class=\"bi bi-check-lg\"></i>");
                    builder.CloseElement();
                    builder.OpenElement(
                        60,
                        "button");
                    builder.AddAttribute(
                        61,
                        "class",
                        "reject");
                    builder.AddAttribute(
                        62,
                        "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(
                            this,
                            () => Reject(row)));
                    builder.AddMarkupContent(
                        63,
                        "<i class=\"bi bi-x-lg\"></i>");
                    builder.CloseElement();
                    builder.OpenElement(
                        64,
                        "button");
                    builder.AddAttribute(
                        65,
                        "class",
                        "return");
                    builder.AddAttribute(
                        66,
                        "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(
                            this,
                            () => Return(row)));
                    builder.AddMarkupContent(
                        67,
                        "<i class=\"bi bi-arrow-return-left\"></i>");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.AddContent(
                68,
                GridPager(requests.Count));
            builder.CloseElement();

            // The panel renders below the table; choosing another row while it is open replaces
            // the row and resets remarks.
            if (selected is not null)
            {
                builder.OpenElement(
                    69,
                    "section");
                builder.AddAttribute(
                    70,
                    "class",
                    "finance-decision");
                builder.OpenElement(
                    71,
                    "h2");
                // Produces a heading such as "Approved request #42".
                builder.AddContent(
                    72,
                    decision);
                builder.AddContent(
                    73,
                    " request #");
                builder.AddContent(
                    74,
                    selected.ApprovalRequestId);
                builder.CloseElement();
                builder.OpenElement(
                    75,
                    "p");
                builder.AddContent(
                    76,
                    selected.CampusName);
                builder.AddMarkupContent(
                    77,
                    " · ");
                builder.AddContent(
                    78,
                    Money(selected.Amount));
                builder.AddMarkupContent(
                    79,
                    " · ");
                builder.AddContent(
                    80,
                    selected.CurrentStageName);
                builder.CloseElement();
                builder.OpenElement(
                    81,
                    "label");
                builder.AddContent(
                    82,
                    "Remarks");
                builder.OpenElement(
                    83,
                    "textarea");
                // The onchange event, not input, updates remarks, so the field is written when the
                // textarea's change is committed. SetUpdatesAttributeName keeps the typed text
                // from being overwritten on re-render.
                builder.AddAttribute(
                    84,
                    "value",
                    BindConverter.FormatValue(remarks));
                builder.AddAttribute(
                    85,
                    "onchange",
                    EventCallback.Factory.CreateBinder(
                        this,
                        (string? value) => remarks = value!,
                        remarks));
                builder.SetUpdatesAttributeName(
                    "value");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(
                    86,
                    "div");
                builder.AddAttribute(
                    87,
                    "class",
                    "finance-actions");
                builder.OpenElement(
                    88,
                    "button");
                builder.AddAttribute(
                    89,
                    "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(
                        this,
                        SaveDecisionAsync));
                // While a save is in flight the button is disabled, which prevents the same
                // decision from being sent twice.
                builder.AddAttribute(
                    90,
                    "disabled",
                    isSaving);
                builder.AddContent(
                    91,
                    "Confirm ");
                builder.AddContent(
                    92,
                    decision);
                builder.CloseElement();
                builder.OpenElement(
                    93,
                    "button");
                builder.AddAttribute(
                    94,
                    "class",
                    "secondary");
                // Cancel only clears selected; the stale decision and remarks are harmless because
                // OpenDecision resets them.
                builder.AddAttribute(
                    95,
                    "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(
                        this,
                        CloseDecision));
                builder.AddContent(
                    96,
                    "Cancel");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // The banner sits outside the selected panel, so a success message stays visible after
            // a successful save closes the panel.
            if (!string.IsNullOrWhiteSpace(message))
            {
                builder.OpenElement(
                    97,
                    "div");
                builder.AddAttribute(
                    98,
                    "class",
                    "finance-message " + (isError ? "error" : "success"));
                builder.AddContent(
                    99,
                    message);
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Loading runs after the first render, so the loading text is painted first. isLoading is
    /// cleared even without access so the page leaves the loading branch. StateHasChanged is needed
    /// because OnAfterRenderAsync does not re-render on its own.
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
            await LoadAsync();
        }

        isLoading = false;
        StateHasChanged();
    }

    /// <summary>
    /// Replaces the whole list with the server's current inbox, then clamps the page so it is not
    /// left beyond the new end.
    /// </summary>
    async Task LoadAsync()
    {
        requests = await ApiClient.GetApprovalInboxAsync();
        ClampPage(requests.Count);
    }

    void Approve(
        ApprovalRequestResponse row)
    {
        OpenDecision(
            row,
            "Approved");
    }

    void Reject(
        ApprovalRequestResponse row)
    {
        OpenDecision(
            row,
            "Rejected");
    }

    void Return(
        ApprovalRequestResponse row)
    {
        OpenDecision(
            row,
            "Returned");
    }

    /// <summary>
    /// Clears remarks and message so nothing from an earlier row or result carries over into the
    /// new decision.
    /// </summary>
    void OpenDecision(
        ApprovalRequestResponse row,
        string value)
    {
        selected = row;
        decision = value;
        remarks = string.Empty;
        message = null;
    }

    void CloseDecision()
    {
        selected = null;
    }

    /// <summary>
    /// The null guard covers the panel having been closed before Confirm ran. The result tuple
    /// carries the response in Item1, and Item2 is used as the error text when Item1 is null. On
    /// failure the panel stays open with its remarks so the user can retry.
    /// </summary>
    async Task SaveDecisionAsync()
    {
        if (selected is null)
        {
            return;
        }

        isSaving = true;
        var request = selected;
        var result = await ApiClient.DecideApprovalAsync(
            selected.ApprovalRequestId,
            new ApprovalDecisionRequest(
                decision,
                remarks));
        // A null response marks the outcome as an error; the message is then Item2.
        isError = result.Item1 is null;
        // The success text reads the request captured before the call, since Cancel may clear
        // selected while it is awaited. It produces text such as "Request #42 is now Approved."
        message = result.Item1 is null
            ? result.Item2
            : $"Request #{request.ApprovalRequestId} is now {result.Item1.Status}.";
        // On success the panel closes and the inbox reloads so the table matches the server after
        // the decision.
        if (result.Item1 is not null)
        {
            selected = null;
            await LoadAsync();
        }

        // Cleared on both paths so Confirm becomes enabled again.
        isSaving = false;
    }

    void ResetPage()
    {
        currentPage = 1;
    }

    /// <summary>
    /// Rounds up and returns at least 1. Example: 41 records at 20 per page gives 3; 0 records
    /// gives 1.
    /// </summary>
    int PageCount(
        int total)
    {
        return Math.Max(
            1,
            (int)Math.Ceiling((double)total / pageSize));
    }

    /// <summary>
    /// Only lowers the page, never raises it. Example: on page 3 at 20 per page, a reload to 40
    /// records gives PageCount 2, so currentPage becomes 2.
    /// </summary>
    void ClampPage(
        int total)
    {
        currentPage = Math.Min(
            currentPage,
            PageCount(total));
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
    /// Caps at the last page computed from the total captured when the pager rendered.
    /// </summary>
    void NextPage(
        int total)
    {
        currentPage = Math.Min(
            PageCount(total),
            currentPage + 1);
    }

    /// <summary>
    /// Returns a fragment that closes over total and reads currentPage and pageSize when rendered.
    /// Example: page 3, 20 per page, 41 total shows "41 to 41 of 41"; an empty inbox shows "0 to 0
    /// of 0".
    /// </summary>
    RenderFragment GridPager(
        int total)
    {
        return builder =>
        {
            builder.OpenElement(
                100,
                "div");
            builder.AddAttribute(
                101,
                "class",
                "grid-pager");
            builder.OpenElement(
                102,
                "span");
            builder.AddContent(
                103,
                "Showing ");
            builder.AddContent(
                104,
                total == 0
                    ? 0
                    : ((currentPage - 1) * pageSize) + 1);
            builder.AddContent(
                105,
                " to ");
            builder.AddContent(
                106,
                Math.Min(
                    currentPage * pageSize,
                    total));
            builder.AddContent(
                107,
                " of ");
            builder.AddContent(
                108,
                total);
            builder.AddContent(
                109,
                " records");
            builder.CloseElement();

            builder.OpenElement(
                110,
                "span");
            builder.AddAttribute(
                111,
                "class",
                "grid-pager-actions");
            builder.OpenElement(
                112,
                "button");
            builder.AddAttribute(
                113,
                "onclick",
                EventCallback.Factory.Create<
                    Microsoft.AspNetCore.Components.Web.MouseEventArgs>(
                        this,
                        PreviousPage));
            // A false boolean makes Blazor omit the disabled attribute entirely, leaving the
            // button enabled.
            builder.AddAttribute(
                114,
                "disabled",
                currentPage <= 1);
            builder.AddContent(
                115,
                "Previous");
            builder.CloseElement();
            builder.OpenElement(
                116,
                "span");
            builder.AddAttribute(
                117,
                "class",
                "grid-page-number");
            builder.AddContent(
                118,
                currentPage);
            builder.CloseElement();
            builder.OpenElement(
                119,
                "button");
            builder.AddAttribute(
                120,
                "onclick",
                EventCallback.Factory.Create<
                    Microsoft.AspNetCore.Components.Web.MouseEventArgs>(
                        this,
                        () => NextPage(total)));
            builder.AddAttribute(
                121,
                "disabled",
                currentPage >= PageCount(total));
            builder.AddContent(
                122,
                "Next");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        };
    }

    /// <summary>
    /// N2 gives two decimals and the current culture's grouping; for example, 2500 becomes "PKR
    /// 2,500.00" where commas group thousands.
    /// </summary>
    static string Money(decimal value)
    {
        return $"PKR {value:N2}";
    }
}
