/*
 * Loads the teacher's dashboard once, after the first render, and turns the response into display
 * values for the page. LoadAsync calls the API client, sets the loading flag and message around
 * the request, and re-renders before and after it. Computed properties derive the greeting, class
 * line, attendance figures, ring angle and pending mark total from the loaded dashboard.
 */
using BelbeTro.Web.Client.Api;
using Microsoft.AspNetCore.Components;

namespace BelbeTro.Web.Client;

public partial class TeacherDashboard : ComponentBase
{
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;

    private TeacherDashboardResponse? dashboard;
    private bool isLoading;
    private string? message;

    /// <summary>
    /// Hours 0–11 give morning, 12–16 afternoon, and 17 onward evening, using local time.
    /// </summary>
    private string DayPart => DateTime.Now.Hour switch
    {
        < 12 => "morning",
        < 17 => "afternoon",
        _ => "evening"
    };

    private string ClassLine => dashboard is null ? "Your teaching overview" :
        string.IsNullOrWhiteSpace(dashboard.SectionName)
            ? $"{dashboard.CampusName} · {dashboard.StaffCode}"
            : $"Class teacher · {dashboard.GradeName} / {dashboard.SectionName} · {dashboard.CampusName}";

    private int AttendanceMarked => dashboard is null ? 0 : dashboard.PresentToday + dashboard.LateToday + dashboard.AbsentToday;
    /// <summary>
    /// Late students count as attended; 18 present, 2 late and 5 absent give 20 of 25, which is 80.
    /// </summary>
    private int AttendancePercent => dashboard?.AttendanceRecorded == true
        ? Percent(dashboard.PresentToday + dashboard.LateToday, AttendanceMarked) : 0;
    private string AttendanceCaption => dashboard?.AttendanceRecorded == true
        ? $"{dashboard.PresentToday} present · {dashboard.LateToday} late" : "Register is not marked";
    private int PendingMarkCount => dashboard?.MarkingQueue.Sum(item => item.PendingStudents) ?? 0;
    /// <summary>
    /// Multiplying by 3.6 maps 0–100 onto 0–360 degrees, so 80 becomes 288deg.
    /// </summary>
    private string AttendanceRingStyle => $"--attendance-value:{AttendancePercent * 3.6}deg";

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Later renders, including those that StateHasChanged triggers, return here without
        // fetching again.
        if (!firstRender) return;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        isLoading = true;
        message = null;
        await InvokeAsync(StateHasChanged);
        try
        {
            dashboard = await ApiClient.GetTeacherDashboardAsync();
        }
        catch (Exception)
        {
            // The earlier dashboard value is left as it was when the fetch fails.
            message = "Teacher dashboard data could not be refreshed. Other workspaces remain available.";
        }
        finally
        {
            isLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// A zero or negative total returns 0 instead of dividing.
    /// </summary>
    private static int Percent(int value, int total) => total <= 0 ? 0 : (int)Math.Round(value * 100d / total);
    private static string Money(decimal amount) => $"PKR {amount:N0}";
    private static string Clock(TimeSpan time) => DateTime.Today.Add(time).ToString("h:mm");
    private static string Initial(string? value) => string.IsNullOrWhiteSpace(value) ? "P" : value.Trim()[0].ToString().ToUpperInvariant();

    private static string Relative(DateTime value)
    {
        var minutes = (DateTime.UtcNow - value.ToUniversalTime()).TotalMinutes;
        // Under one minute still shows 1m; 150 minutes shows 2h ago; a day or more shows day and
        // month.
        return minutes < 60 ? $"{Math.Max(1, (int)minutes)}m ago" : minutes < 1440 ? $"{(int)(minutes / 60)}h ago" : value.ToString("dd MMM");
    }

    private static string PeriodState(TeacherDashboardPeriodResponse period)
    {
        var now = DateTime.Now.TimeOfDay;
        if (now >= period.StartTime && now <= period.EndTime) return "now";
        return now > period.EndTime ? "done" : "upcoming";
    }
}
