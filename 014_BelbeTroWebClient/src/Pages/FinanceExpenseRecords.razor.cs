/*
 * Shows a date- and campus-filtered list of expense records with in-memory paging. On first render
 * it initializes the API client, checks route access against the session's roles and permissions,
 * then loads the campus list followed by the records. The campus select and the date inputs only
 * update fields, and records are fetched again only when Apply is clicked, which also returns to
 * page one. The page-size select and the pager buttons slice the records already loaded, without
 * calling the API.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages;

[Route("/finance/expenses/records")]
public class FinanceExpenseRecords : ComponentBase
{
    [Inject]
    private BelbeTroApiClient ApiClient { get; set; } = default!;
    /// <summary>
    /// Set before the first await in OnAfterRenderAsync, so the startup load runs at most once per
    /// component instance.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// The default range runs from the first of the current month to today; on the 17th of a month
    /// it covers the 1st through the 17th.
    /// </summary>
    private DateOnly? fromDate = new(DateTime.Today.Year, DateTime.Today.Month, 1);
    private DateOnly? toDate = DateOnly.FromDateTime(DateTime.Today);
    /// <summary>
    /// Zero stands for "All accessible campuses"; LoadAsync sends null to the API instead of 0.
    /// </summary>
    private long campusId;
    private IReadOnlyCollection<FinanceCampusAccessResponse> campuses = [];
    private IReadOnlyCollection<ExpenseRecordResponse> records = [];
    /// <summary>
    /// Must stay positive, because PageCount and PagedRecords divide and multiply by it.
    /// </summary>
    private int pageSize = 20;
    /// <summary>
    /// One-based page index into records.
    /// </summary>
    private int currentPage = 1;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Expense Records")));
        __builder.CloseComponent();
        __builder.AddMarkupContent(3, "\n");
        __builder.OpenElement(4, "main");
        __builder.AddAttribute(5, "class", "finance-page");
        __builder.AddMarkupContent(6, "<header class=\"finance-head\"><div><span>Finance · Expenses</span><h1>Expense Records</h1></div></header>\n    ");
        __builder.OpenComponent<FinanceModuleTabs>(7);
        __builder.CloseComponent();
        // Recomputed on every render from the API client's current session, so the result can
        // change once initialization finishes and the page rerenders.
        if (!HasAccess)
        {
            __builder.AddMarkupContent(8, "<section class=\"finance-state\">You do not have access to expense records.</section>");
        }
        else
        {
            __builder.OpenElement(9, "section");
            __builder.AddAttribute(10, "class", "finance-filters");

            __builder.OpenElement(11, "label");
            __builder.AddContent(12, "Campus");
            __builder.OpenElement(13, "select");
            __builder.AddAttribute(14, "value", BindConverter.FormatValue(campusId));
            // The binder parses the selected option's value into a long and stores it; nothing is
            // reloaded until Apply is clicked.
            __builder.AddAttribute(15, "onchange",
                EventCallback.Factory.CreateBinder(this, (long value) => campusId = value, campusId));
            // Tells the renderer that onchange updates the value attribute, so diffing keeps the
            // DOM select in step with campusId.
            __builder.SetUpdatesAttributeName("value");
            __builder.OpenElement(16, "option");
            __builder.AddAttribute(17, "value", "0");
            __builder.AddContent(18, "All accessible campuses");
            __builder.CloseElement();
            foreach (var campus in campuses)
            {
                __builder.OpenElement(19, "option");
                // The option value is the campus id, which the long binder above parses back.
                __builder.AddAttribute(20, "value", campus.CampusId);
                __builder.AddContent(21, campus.CampusName);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.OpenElement(22, "label");
            __builder.AddContent(23, "From");
            __builder.OpenComponent<InputDate<DateOnly?>>(24);
            __builder.AddAttribute(25, "Value", fromDate);
            __builder.AddAttribute(26, "ValueChanged",
                EventCallback.Factory.Create<DateOnly?>(this, value => fromDate = value));
            // InputBase requires ValueExpression to identify the bound field and throws without
            // it.
            __builder.AddAttribute(27, "ValueExpression", (Expression<Func<DateOnly?>>)(() => fromDate));
            __builder.CloseComponent();
            __builder.CloseElement();

            __builder.OpenElement(28, "label");
            __builder.AddContent(29, "To");
            __builder.OpenComponent<InputDate<DateOnly?>>(30);
            __builder.AddAttribute(31, "Value", toDate);
            __builder.AddAttribute(32, "ValueChanged",
                EventCallback.Factory.Create<DateOnly?>(this, value => toDate = value));
            __builder.AddAttribute(33, "ValueExpression", (Expression<Func<DateOnly?>>)(() => toDate));
            __builder.CloseComponent();
            __builder.CloseElement();

            __builder.OpenElement(34, "label");
            __builder.AddAttribute(35, "class", "entries-control");
            __builder.AddContent(36, "Show ");
            __builder.OpenElement(37, "select");
            __builder.AddAttribute(38, "value", BindConverter.FormatValue(pageSize));
            // Changing the size resets to page one; otherwise a user on page 5 at 20 rows who
            // switches to 100 rows would land on a page past the end of 45 records.
            __builder.AddAttribute(39, "onchange",
                EventCallback.Factory.CreateBinder(this, (int value) =>
                {
                    pageSize = value;
                    ResetPage();
                    return Task.CompletedTask;
                }, pageSize));
            __builder.SetUpdatesAttributeName("value");
            // These options have no value attribute, so the browser uses their text, which the int
            // binder parses.
            __builder.OpenElement(40, "option");
            __builder.AddContent(41, "10");
            __builder.CloseElement();
            __builder.OpenElement(42, "option");
            __builder.AddContent(43, "20");
            __builder.CloseElement();
            __builder.OpenElement(44, "option");
            __builder.AddContent(45, "50");
            __builder.CloseElement();
            __builder.OpenElement(46, "option");
            __builder.AddContent(47, "100");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddContent(48, " entries");
            __builder.CloseElement();

            __builder.OpenElement(49, "button");
            // After startup this is the only control that fetches records from the API.
            __builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            __builder.AddMarkupContent(51, "<i class=\"bi bi-funnel\"></i> Apply");
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.AddMarkupContent(52, "\n        ");
            __builder.OpenElement(53, "div");
            __builder.AddAttribute(54, "class", "finance-table-wrap");
            __builder.OpenElement(55, "table");
            __builder.AddAttribute(56, "class", "finance-table");
            __builder.AddMarkupContent(57, "<thead><tr><th>Date</th><th>Campus</th><th>Category</th><th>Vendor</th><th>Payment</th><th>Amount</th><th>Journal</th></tr></thead>");
            __builder.OpenElement(58, "tbody");
            // The empty message depends on the whole result set, not on the current page.
            if (records.Count == 0)
            {
                __builder.AddMarkupContent(59, "<tr><td colspan=\"7\">No approved expenses match this filter.</td></tr>");
            }
            else
            {
                // Only the current page's slice of records is rendered.
                foreach (var record in PagedRecords)
                {
                    __builder.OpenElement(60, "tr");
                    __builder.OpenElement(61, "td");
                    __builder.AddContent(62, record.ExpenseDate.ToString("dd MMM yyyy"));
                    __builder.CloseElement();
                    __builder.OpenElement(63, "td");
                    __builder.AddContent(64, record.CampusName);
                    __builder.CloseElement();
                    __builder.OpenElement(65, "td");
                    __builder.AddContent(66, record.CategoryName);
                    __builder.CloseElement();
                    __builder.OpenElement(67, "td");
                    __builder.AddContent(68, record.VendorName ?? "-");
                    __builder.CloseElement();
                    __builder.OpenElement(69, "td");
                    __builder.AddContent(70, record.PaymentMode);
                    __builder.CloseElement();
                    __builder.OpenElement(71, "td");
                    __builder.AddContent(72, Money(record.Amount));
                    __builder.CloseElement();
                    __builder.OpenElement(73, "td");
                    // Shows "-" when PostedJournalEntryId is null.
                    __builder.AddContent(74, record.PostedJournalEntryId?.ToString() ?? "-");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
            __builder.CloseElement();
            // The pager receives the total count of loaded records, not the page slice.
            __builder.AddContent(75, GridPager(records.Count));
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    /// <summary>
    /// Page 3 at size 20 skips 40 records and takes 20, giving records 41 to 60.
    /// </summary>
    private IEnumerable<ExpenseRecordResponse> PagedRecords =>
        records.Skip((currentPage - 1) * pageSize).Take(pageSize);

    private bool HasAccess => RoleAccessMatrix.CanAccessRoute(
        "/finance/expenses/records",
        ApiClient.Session?.Roles,
        ApiClient.Session?.Permissions);

    /// <summary>
    /// Runs the startup load after the first render rather than during initialization.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender || initialized)
        {
            return;
        }

        initialized = true;
        // Must complete before HasAccess is checked, because access is read from the client's
        // session.
        await ApiClient.InitializeAsync();
        if (HasAccess)
        {
            campuses = await ApiClient.GetFinanceCampusesAsync();
            await LoadAsync();
        }
        // Needed because updating fields in OnAfterRenderAsync does not trigger another render by
        // itself.
        StateHasChanged();
    }

    private async Task LoadAsync()
    {
        // Runs before the await, so the page index is already one when the new records arrive.
        ResetPage();
        records = await ApiClient.GetExpensesAsync(
            campusId == 0 ? null : campusId, fromDate, toDate);
    }

    private void ResetPage() => currentPage = 1;
    /// <summary>
    /// 45 records at size 20 gives ceiling(2.25) = 3 pages; zero records still gives 1, so Next
    /// stays disabled on an empty table.
    /// </summary>
    private int PageCount(int total) => Math.Max(1, (int)Math.Ceiling(total / (double)pageSize));
    private void PreviousPage() => currentPage = Math.Max(1, currentPage - 1);
    /// <summary>
    /// Clamped to the last page, so repeated clicks cannot move past the end.
    /// </summary>
    private void NextPage(int total) => currentPage = Math.Min(PageCount(total), currentPage + 1);

    private RenderFragment GridPager(int total) => __builder =>
    {
        __builder.OpenElement(76, "div");
        __builder.AddAttribute(77, "class", "grid-pager");
        __builder.OpenElement(78, "span");
        __builder.AddContent(79, "Showing ");
        // With page 3, size 20 and 45 records, this reads "Showing 41 to 45 of 45 records"; with
        // no records it reads "0 to 0 of 0".
        __builder.AddContent(80, total == 0 ? 0 : (currentPage - 1) * pageSize + 1);
        __builder.AddContent(81, " to ");
        __builder.AddContent(82, Math.Min(currentPage * pageSize, total));
        __builder.AddContent(83, " of ");
        __builder.AddContent(84, total);
        __builder.AddContent(85, " records");
        __builder.CloseElement();
        __builder.OpenElement(86, "span");
        __builder.AddAttribute(87, "class", "grid-pager-actions");
        __builder.OpenElement(88, "button");
        __builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPage));
        __builder.AddAttribute(90, "disabled", currentPage <= 1);
        __builder.AddContent(91, "Previous");
        __builder.CloseElement();
        __builder.OpenElement(92, "span");
        __builder.AddAttribute(93, "class", "grid-page-number");
        __builder.AddContent(94, currentPage);
        __builder.CloseElement();
        __builder.OpenElement(95, "button");
        // The lambda captures the total passed at render time, which is the count of the records
        // then loaded.
        __builder.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NextPage(total)));
        __builder.AddAttribute(97, "disabled", currentPage >= PageCount(total));
        __builder.AddContent(98, "Next");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    };

    /// <summary>
    /// N2 formats with group separators and two decimals for the current culture, so 1234.5 becomes
    /// "PKR 1,234.50" under an English culture.
    /// </summary>
    private static string Money(decimal value) => $"PKR {value:N2}";
}
