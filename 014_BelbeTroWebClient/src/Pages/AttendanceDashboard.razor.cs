/*
 * Drives an attendance dashboard page. After the first render it initializes the API client and,
 * only when the session is authenticated and its roles allow the "/attendance" route, fetches a
 * summary. Until then, or if nothing comes back, a zero-filled summary covers today, month to date
 * and year to date. Helpers turn each period into a title and a date range.
 */
using Microsoft.AspNetCore.Components;

namespace BelbeTro.Web.Client.Pages;

public partial class AttendanceDashboard
{
    private bool initialized;
    private bool isLoading = true;
    /// <summary>
    /// Starting with zero counts means markup rendered before loading finishes never sees a null
    /// summary.
    /// </summary>
    private AttendanceDashboardSummaryResponse summary = EmptySummary();

    [Inject]
    private BelbeTroApiClient ApiClient { get; set; } = default!;

    private bool IsReady => ApiClient.IsAuthenticated;

    private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/attendance", ApiClient.Session?.Roles);

    private IReadOnlyCollection<AttendancePeriodSummaryResponse> summaryPeriods =>
    [
        summary.Today,
        summary.ThisMonth,
        summary.CurrentYear
    ];

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The flag keeps initialization and loading to a single run.
        if (!firstRender || initialized)
        {
            return;
        }

        initialized = true;
        await ApiClient.InitializeAsync();
        if (IsReady && HasAccess)
        {
            var loaded = await ApiClient.GetAttendanceDashboardSummaryAsync();
            // A null response falls back to the zero-filled periods, not null.
            summary = loaded ?? EmptySummary();
        }

        isLoading = false;
        // Rendering is not triggered automatically after OnAfterRenderAsync, so this shows the
        // loaded data.
        StateHasChanged();
    }

    private static AttendanceDashboardSummaryResponse EmptySummary()
    {
        var today = DateOnly.FromDateTime(DateTime.Today);
        var startOfMonth = new DateOnly(today.Year, today.Month, 1);
        var startOfYear = new DateOnly(today.Year, 1, 1);
        return new AttendanceDashboardSummaryResponse(
            new AttendancePeriodSummaryResponse("Today", today, today, 0, 0, 0, 0, 0),
            new AttendancePeriodSummaryResponse("ThisMonth", startOfMonth, today, 0, 0, 0, 0, 0),
            new AttendancePeriodSummaryResponse("CurrentYear", startOfYear, today, 0, 0, 0, 0, 0));
    }

    private static string PeriodTitle(AttendancePeriodSummaryResponse period)
    {
        return period.PeriodKey switch
        {
            "Today" => "Today",
            "ThisMonth" => "Month to date",
            "CurrentYear" => "Year to date",
            _ => period.PeriodKey
        };
    }

    private static string PeriodRange(AttendancePeriodSummaryResponse period)
    {
        return $"{period.StartDate:dd MMM yyyy} - {period.EndDate:dd MMM yyyy}";
    }
}
