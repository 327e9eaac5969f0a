/*
 * Pairs one payroll run's summary with the staff rows of that run.
 */
namespace BelbeTro.Finance.Contracts;

public sealed record PayrollRunDetailResponse(
    PayrollRunSummaryResponse Run,
    IReadOnlyCollection<PayrollRunStaffResponse> Staff);
