/*
 * Code-behind for a Blazor fees dashboard that loads its data once, after the first render. It
 * initializes the API client session, then checks authentication and access to the "/fees" route.
 * With access, it fetches up to 200 fee invoices plus campus and academic-year option lists in
 * parallel. Every total, count and campus ranking is a computed property that re-reads the invoice
 * list on each access, so all of them stay zero or empty until loading succeeds.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;

namespace BelbeTro.Web.Client.Pages;

public partial class FeesDashboard
{
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;

    private bool initialized;
    private bool isLoading = true;
    private bool loadFailed;
    private IReadOnlyCollection<FeeInvoiceGridRowResponse> invoices = [];
    private int campusCount;
    private int academicYearCount;

    private bool IsReady => ApiClient.IsAuthenticated;
    private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/fees", ApiClient.Session?.Roles);
    private decimal TotalBilled => invoices.Sum(row => row.TotalAmount);
    private decimal TotalCollected => invoices.Sum(row => row.PaidAmount);
    private decimal TotalOutstanding => invoices.Sum(row => row.OutstandingAmount);
    /// <summary>
    /// Returns 0 when nothing is billed, so it never divides by zero, and caps overpayment at 100;
    /// billed 1000 with 250 collected gives 25.
    /// </summary>
    private decimal CollectionRate => TotalBilled <= 0 ? 0 : Math.Min(100, (TotalCollected / TotalBilled) * 100);
    private int FullyPaidCount => invoices.Count(row => row.OutstandingAmount <= 0);
    private int OverdueInvoiceCount => invoices.Count(IsOverdue);
    private decimal OverdueAmount => invoices.Where(IsOverdue).Sum(row => row.OutstandingAmount);
    /// <summary>
    /// Due-today needs a due date equal to local today, while IsOverdue needs a date strictly
    /// before it, so no invoice is counted in both.
    /// </summary>
    private int DueTodayCount => invoices.Count(row => row.OutstandingAmount > 0 && row.DueDate == DateOnly.FromDateTime(DateTime.Today));
    private decimal DueTodayAmount => invoices.Where(row => row.OutstandingAmount > 0 && row.DueDate == DateOnly.FromDateTime(DateTime.Today)).Sum(row => row.OutstandingAmount);
    /// <summary>
    /// Partial and unpaid split open invoices by PaidAmount; invoices with nothing outstanding fall
    /// into neither.
    /// </summary>
    private int PartiallyPaidCount => invoices.Count(row => row.PaidAmount > 0 && row.OutstandingAmount > 0);
    private int UnpaidInvoiceCount => invoices.Count(row => row.PaidAmount <= 0 && row.OutstandingAmount > 0);
    private int OutstandingStudentCount => invoices
        .Where(row => row.OutstandingAmount > 0)
        .Select(row => row.StudentId)
        .Distinct()
        .Count();

    /// <summary>
    /// Ranks campuses by outstanding total and keeps the top three; the sort is stable, so tied
    /// campuses keep the order in which they first appear.
    /// </summary>
    private IReadOnlyCollection<CampusFeeExposure> CampusExposure => invoices
        .GroupBy(row => row.CampusName)
        .Select(group => new CampusFeeExposure(group.Key, group.Sum(row => row.OutstandingAmount)))
        .OrderByDescending(row => row.Outstanding)
        .Take(3)
        .ToArray();

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender || initialized)
        {
            return;
        }

        initialized = true;
        await ApiClient.InitializeAsync();
        if (IsReady && HasAccess)
        {
            try
            {
                await LoadDashboardAsync();
            }
            catch (Exception)
            {
                // The finally block in LoadDashboardAsync has already cleared isLoading, so only
                // the failure flag is set here.
                loadFailed = true;
            }
        }
        else
        {
            isLoading = false;
        }

        // Changes made in OnAfterRenderAsync do not re-render on their own, so the new state is
        // shown only after this call.
        StateHasChanged();
    }

    private async Task LoadDashboardAsync()
    {
        isLoading = true;
        try
        {
            var invoiceTask = ApiClient.GetFeeInvoicesAsync(campusId: null, campusName: null, status: null, search: null, skip: 0, take: 200);
            var campusTask = ApiClient.GetCampusOptionsAsync();
            var academicYearTask = ApiClient.GetAcademicYearOptionsAsync();
            // If any of the three requests fails, WhenAll throws before the fields below are
            // assigned, so none of them changes.
            await Task.WhenAll(invoiceTask, campusTask, academicYearTask);

            invoices = await invoiceTask;
            campusCount = (await campusTask).Count;
            academicYearCount = (await academicYearTask).Count;
        }
        finally
        {
            isLoading = false;
        }
    }

    private static bool IsOverdue(FeeInvoiceGridRowResponse row) => row.OutstandingAmount > 0 && row.DueDate < DateOnly.FromDateTime(DateTime.Today);

    private static string FormatMoney(decimal amount) => amount.ToString("N2");

    private static string FormatCompactMoney(decimal amount) => amount.ToString("N0");

    private sealed record CampusFeeExposure(string Name, decimal Outstanding);
}
