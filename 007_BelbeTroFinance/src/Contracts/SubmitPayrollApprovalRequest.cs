namespace BelbeTro.Finance.Contracts;

/// <summary>Body for requesting a payroll-run approval (PayrollRunId is carried here).</summary>
public sealed record SubmitPayrollApprovalRequest(
    long PayrollRunId,
    long CampusId,
    DateOnly PayrollMonth,
    decimal Amount,
    int EmployeeCount,
    string Description);
