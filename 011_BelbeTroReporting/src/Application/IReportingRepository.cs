/*
 * Declares the data-access contract for reporting. The summary and management dashboard are scoped
 * by user and super-admin flag, and the student and teacher dashboards are per user.
 */
using BelbeTro.Reporting.Contracts;

namespace BelbeTro.Reporting.Application;

public interface IReportingRepository
{
    Task<ReportingSummaryResponse> GetSummaryAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);

    Task<ManagementDashboardResponse> GetManagementDashboardAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);

    /// <summary>
    /// A null result is allowed here and for the teacher dashboard, but not for the summary or the
    /// management dashboard.
    /// </summary>
    Task<StudentDashboardResponse?> GetStudentDashboardAsync(long userId, CancellationToken cancellationToken);

    Task<TeacherDashboardResponse?> GetTeacherDashboardAsync(long userId, CancellationToken cancellationToken);
}
