/*
 * Checks payroll component definitions and new payroll run requests, then hands them to a
 * repository; every other payroll query or action goes straight to the repository unchanged. The
 * only state is the injected repository and two static case-insensitive sets of allowed component
 * and calculation types. A failed check throws InvalidOperationException before any repository
 * call, so the repository never receives a save or create request that failed these checks.
 */
using BelbeTro.Finance.Contracts;

namespace BelbeTro.Finance.Application;

public sealed class PayrollService : IPayrollService
{
    private readonly IPayrollRepository _repository;

    public PayrollService(IPayrollRepository repository)
    {
        _repository = repository;
    }

    public Task<PayrollDashboardResponse> GetDashboardAsync(long userId, CancellationToken cancellationToken)
        => _repository.GetDashboardAsync(userId, cancellationToken);

    public Task<IReadOnlyCollection<PayrollComponentResponse>> GetComponentsAsync(
        bool includeInactive,
        CancellationToken cancellationToken)
        => _repository.GetComponentsAsync(includeInactive, cancellationToken);

    public Task<PayrollComponentResponse> SaveComponentAsync(
        long? componentId,
        SavePayrollComponentRequest request,
        long userId,
        CancellationToken cancellationToken)
    {
        // Checks run in order and the first failure throws, so a request with several problems
        // reports only the earliest one; a code made only of whitespace is rejected like a missing
        // one.
        if (string.IsNullOrWhiteSpace(request.ComponentCode))
        {
            throw new InvalidOperationException("Component code is required.");
        }

        if (string.IsNullOrWhiteSpace(request.ComponentName))
        {
            throw new InvalidOperationException("Component name is required.");
        }

        // The set ignores case, so "earning" passes, and the request reaches the repository with
        // the caller's casing unchanged.
        if (!ComponentTypes.Contains(request.ComponentType))
        {
            throw new InvalidOperationException("Component type must be Earning or Deduction.");
        }

        if (!CalculationTypes.Contains(request.CalculationType))
        {
            throw new InvalidOperationException("Calculation type must be Fixed or PercentOfBasic.");
        }

        if (request.DefaultValue < 0m)
        {
            throw new InvalidOperationException("Default value cannot be negative.");
        }

        // Only PercentOfBasic values are capped, and the negative check above already ran, so a
        // percentage must lie in 0 to 100 inclusive: 100 passes, 100.5 fails, while a Fixed value
        // of 250 passes.
        if (request.CalculationType.Equals("PercentOfBasic", StringComparison.OrdinalIgnoreCase) &&
            request.DefaultValue > 100m)
        {
            throw new InvalidOperationException("A percentage component cannot exceed 100 percent.");
        }

        return _repository.SaveComponentAsync(componentId, request, userId, cancellationToken);
    }

    /// <summary>
    /// The requested count is clamped before the repository call: 0 or -5 becomes 1, 500 becomes
    /// 200, and 50 stays 50.
    /// </summary>
    public Task<IReadOnlyCollection<PayrollRunSummaryResponse>> GetRunsAsync(
        long userId,
        long? campusId,
        int take,
        CancellationToken cancellationToken)
        => _repository.GetRunsAsync(userId, campusId, Math.Clamp(take, 1, 200), cancellationToken);

    public Task<PayrollRunDetailResponse> GetRunAsync(
        long payrollRunId,
        long userId,
        CancellationToken cancellationToken)
        => _repository.GetRunAsync(payrollRunId, userId, cancellationToken);

    public Task<PayrollRunSummaryResponse> CreateRunAsync(
        CreatePayrollRunRequest request,
        long userId,
        CancellationToken cancellationToken)
    {
        // Zero or a negative campus id counts as no campus.
        if (request.CampusId <= 0)
        {
            throw new InvalidOperationException("Campus is required.");
        }

        // Any day other than the 1st is rejected rather than normalised to the month start.
        if (request.PayrollMonth.Day != 1)
        {
            throw new InvalidOperationException("Payroll month must be the first day of a month.");
        }

        // The limit is today's UTC date plus one month: if today is the 15th, the first of next
        // month passes and the first of the month after fails.
        if (request.PayrollMonth > DateOnly.FromDateTime(DateTime.UtcNow).AddMonths(1))
        {
            throw new InvalidOperationException("Payroll cannot be created more than one month in advance.");
        }

        return _repository.CreateRunAsync(request, userId, cancellationToken);
    }

    public Task<PayrollRunDetailResponse> CalculateRunAsync(
        long payrollRunId,
        long userId,
        CancellationToken cancellationToken)
        => _repository.CalculateRunAsync(payrollRunId, userId, cancellationToken);

    public Task<ApprovalRequestResponse> SubmitRunAsync(
        long payrollRunId,
        long userId,
        CancellationToken cancellationToken)
        => _repository.SubmitRunAsync(payrollRunId, userId, cancellationToken);

    public Task<PayrollReportSnapshotResponse> GetPayrollReportSnapshotAsync(
        long userId,
        long? campusId,
        CancellationToken cancellationToken)
        => _repository.GetPayrollReportSnapshotAsync(userId, campusId, cancellationToken);

    /// <summary>
    /// Accepted component types, matched ignoring case.
    /// </summary>
    private static readonly HashSet<string> ComponentTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        "Earning",
        "Deduction"
    };

    /// <summary>
    /// Accepted calculation types, matched ignoring case; PercentOfBasic values are also capped at
    /// 100 in SaveComponentAsync.
    /// </summary>
    private static readonly HashSet<string> CalculationTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        "Fixed",
        "PercentOfBasic"
    };
}
