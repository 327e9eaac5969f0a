/*
 * Immutable set of payroll counts and current-month decimal totals for gross, deductions and net.
 */
namespace BelbeTro.Finance.Contracts;

public sealed record PayrollDashboardResponse(
    int ActiveComponents,
    int CurrentMonthRuns,
    int EmployeesCalculated,
    decimal CurrentMonthGross,
    decimal CurrentMonthDeductions,
    decimal CurrentMonthNet,
    int PendingApprovalRuns,
    int ExceptionRuns);
