/*
 * Declares the reporting operations that callers use, with the same four signatures and nullable
 * dashboard results as IReportingRepository.
 */
using BelbeTro.Reporting.Contracts;

namespace BelbeTro.Reporting.Application;

public interface IReportingService
{
    /// <summary>
    /// The caller supplies isSuperAdmin; the contract takes the flag as given instead of resolving
    /// it from userId.
    /// </summary>
    Task<ReportingSummaryResponse> GetSummaryAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);

    Task<ManagementDashboardResponse> GetManagementDashboardAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);

    Task<StudentDashboardResponse?> GetStudentDashboardAsync(long userId, CancellationToken cancellationToken);

    Task<TeacherDashboardResponse?> GetTeacherDashboardAsync(long userId, CancellationToken cancellationToken);
}
