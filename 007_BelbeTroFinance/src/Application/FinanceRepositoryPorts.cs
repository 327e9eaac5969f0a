/*
 * Declares the storage interfaces behind the finance approval workflow and payroll services, using
 * response and request records from the Contracts namespace. Every method is asynchronous and
 * takes a CancellationToken. Every method except GetExpenseCategoriesAsync and GetComponentsAsync
 * also takes the acting user's id. Expense submissions and payroll run submissions both return
 * ApprovalRequestResponse, the same record the workflow's inbox and history queries return.
 */
using BelbeTro.Finance.Contracts;

namespace BelbeTro.Finance.Application;

/// <summary>
/// Storage port of FinanceWorkflowService, member for member with IFinanceWorkflowService.
/// </summary>
public interface IFinanceWorkflowRepository
{
    Task<IReadOnlyCollection<FinanceCampusAccessResponse>> GetAccessibleCampusesAsync(long userId, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<ExpenseCategoryOptionResponse>> GetExpenseCategoriesAsync(CancellationToken cancellationToken);
    /// <summary>
    /// Unlike the other workflow reads, dashboard, inbox, history, single-request and decision
    /// calls receive the caller's permission names next to the user id.
    /// </summary>
    Task<FinanceDashboardResponse> GetDashboardAsync(long userId, IReadOnlyCollection<string> permissions, CancellationToken cancellationToken);
    Task<ApprovalRequestResponse> SubmitExpenseAsync(SubmitExpenseApprovalRequest request, long userId, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<ApprovalRequestResponse>> GetInboxAsync(long userId, IReadOnlyCollection<string> permissions, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<ApprovalRequestResponse>> GetHistoryAsync(long userId, IReadOnlyCollection<string> permissions, CancellationToken cancellationToken);
    Task<ApprovalRequestHistoryResponse> GetRequestAsync(long requestId, long userId, IReadOnlyCollection<string> permissions, CancellationToken cancellationToken);
    /// <summary>
    /// Takes the request id, the decision payload and the caller's permissions, and returns a
    /// decision record rather than the updated request.
    /// </summary>
    Task<ApprovalDecisionResponse> DecideAsync(long requestId, ApprovalDecisionRequest request, long userId, IReadOnlyCollection<string> permissions, CancellationToken cancellationToken);
    /// <summary>
    /// The campus and both date bounds are nullable, so callers can pass any combination of them or
    /// none.
    /// </summary>
    Task<IReadOnlyCollection<ExpenseRecordResponse>> GetExpensesAsync(long userId, long? campusId, DateOnly? fromDate, DateOnly? toDate, CancellationToken cancellationToken);
    Task<ExpenseReportSnapshotResponse> GetExpenseReportSnapshotAsync(long userId, long? campusId, CancellationToken cancellationToken);
}

/// <summary>
/// Storage port of PayrollService, member for member with IPayrollService.
/// </summary>
public interface IPayrollRepository
{
    Task<PayrollDashboardResponse> GetDashboardAsync(long userId, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<PayrollComponentResponse>> GetComponentsAsync(bool includeInactive, CancellationToken cancellationToken);
    /// <summary>
    /// The component id is nullable, and the saving user's id is passed with the request.
    /// </summary>
    Task<PayrollComponentResponse> SaveComponentAsync(long? componentId, SavePayrollComponentRequest request, long userId, CancellationToken cancellationToken);
    /// <summary>
    /// Takes an int take count alongside an optional campus id.
    /// </summary>
    Task<IReadOnlyCollection<PayrollRunSummaryResponse>> GetRunsAsync(long userId, long? campusId, int take, CancellationToken cancellationToken);
    Task<PayrollRunDetailResponse> GetRunAsync(long payrollRunId, long userId, CancellationToken cancellationToken);
    Task<PayrollRunSummaryResponse> CreateRunAsync(CreatePayrollRunRequest request, long userId, CancellationToken cancellationToken);
    Task<PayrollRunDetailResponse> CalculateRunAsync(long payrollRunId, long userId, CancellationToken cancellationToken);
    /// <summary>
    /// Returns the shared ApprovalRequestResponse, so a submitted run surfaces in the same shape as
    /// a submitted expense.
    /// </summary>
    Task<ApprovalRequestResponse> SubmitRunAsync(long payrollRunId, long userId, CancellationToken cancellationToken);
    Task<PayrollReportSnapshotResponse> GetPayrollReportSnapshotAsync(long userId, long? campusId, CancellationToken cancellationToken);
}
