/*
 * Declares payroll operations: a dashboard, components that can be listed with or without inactive
 * ones and saved, and payroll runs that are created, calculated, submitted, listed singly or in
 * bulk and reported. GetComponentsAsync is the only method without a userId, taking just the
 * inactive flag.
 */
using BelbeTro.Finance.Contracts;

namespace BelbeTro.Finance.Application;

public interface IPayrollService
{
    Task<PayrollDashboardResponse> GetDashboardAsync(
        long userId,
        CancellationToken cancellationToken);

    Task<IReadOnlyCollection<PayrollComponentResponse>> GetComponentsAsync(
        bool includeInactive,
        CancellationToken cancellationToken);

    /// <summary>
    /// componentId is nullable, while the request object carries the rest of the input.
    /// </summary>
    Task<PayrollComponentResponse> SaveComponentAsync(
        long? componentId,
        SavePayrollComponentRequest request,
        long userId,
        CancellationToken cancellationToken);

    Task<IReadOnlyCollection<PayrollRunSummaryResponse>> GetRunsAsync(
        long userId,
        long? campusId,
        int take,
        CancellationToken cancellationToken);

    Task<PayrollRunDetailResponse> GetRunAsync(
        long payrollRunId,
        long userId,
        CancellationToken cancellationToken);

    Task<PayrollRunSummaryResponse> CreateRunAsync(
        CreatePayrollRunRequest request,
        long userId,
        CancellationToken cancellationToken);

    /// <summary>
    /// CreateRunAsync returns only a summary, whereas this returns the full run detail, and
    /// SubmitRunAsync returns an approval request instead of a run.
    /// </summary>
    Task<PayrollRunDetailResponse> CalculateRunAsync(
        long payrollRunId,
        long userId,
        CancellationToken cancellationToken);

    Task<ApprovalRequestResponse> SubmitRunAsync(
        long payrollRunId,
        long userId,
        CancellationToken cancellationToken);

    Task<PayrollReportSnapshotResponse> GetPayrollReportSnapshotAsync(
        long userId,
        long? campusId,
        CancellationToken cancellationToken);
}
