/*
 * Forwards each reporting and dashboard request, with its arguments unchanged, to the injected
 * repository and adds no logic of its own.
 */
using System.Threading;
using System.Threading.Tasks;
using BelbeTro.Reporting.Contracts;

namespace BelbeTro.Reporting.Application;

public sealed class ReportingService : IReportingService
{
    private readonly IReportingRepository _repository;

    /// <summary>
    /// The repository is stored without a null check, so a null one fails only when a method is
    /// first called.
    /// </summary>
    public ReportingService(IReportingRepository repository)
    {
        _repository = repository;
    }

    /// <summary>
    /// Whatever the super-admin flag changes is decided by the repository.
    /// </summary>
    public Task<ReportingSummaryResponse> GetSummaryAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken)
        => _repository.GetSummaryAsync(userId, isSuperAdmin, cancellationToken);

    public Task<ManagementDashboardResponse> GetManagementDashboardAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken)
        => _repository.GetManagementDashboardAsync(userId, isSuperAdmin, cancellationToken);

    /// <summary>
    /// Takes no admin flag, and a null result is handed back to the caller untouched.
    /// </summary>
    public Task<StudentDashboardResponse?> GetStudentDashboardAsync(long userId, CancellationToken cancellationToken)
        => _repository.GetStudentDashboardAsync(userId, cancellationToken);

    public Task<TeacherDashboardResponse?> GetTeacherDashboardAsync(long userId, CancellationToken cancellationToken)
        => _repository.GetTeacherDashboardAsync(userId, cancellationToken);
}
