/*
 * Exposes the management, student and teacher dashboards through the shared BelbeTroApiClient,
 * taking no arguments and returning each nullable result as that client produces it.
 */
namespace BelbeTro.Web.Client.Api;

public sealed class ReportingApiClient
{
    private readonly BelbeTroApiClient api;

    public ReportingApiClient(BelbeTroApiClient api)
    {
        this.api = api;
    }

    public Task<ManagementDashboardResponse?> GetManagementDashboardAsync()
        => this.api.GetManagementDashboardAsync();

    public Task<StudentDashboardResponse?> GetStudentDashboardAsync()
        => this.api.GetStudentDashboardAsync();

    public Task<TeacherDashboardResponse?> GetTeacherDashboardAsync()
        => this.api.GetTeacherDashboardAsync();
}
