/*
 * Declares the expense approval workflow: campus access and category lookups, a dashboard, expense
 * submission, an inbox and history of approval requests, a single request with its history,
 * decisions on a request, and expense listings and report snapshots. The dashboard, inbox,
 * history, request and decision methods take the caller's permission strings beside userId. The
 * expense reads take userId with an optional campus filter, and GetExpensesAsync also takes
 * optional dates.
 */
using BelbeTro.Finance.Contracts;

namespace BelbeTro.Finance.Application;

public interface IFinanceWorkflowService
{
    Task<IReadOnlyCollection<FinanceCampusAccessResponse>> GetAccessibleCampusesAsync(
        long userId,
        CancellationToken cancellationToken);

    /// <summary>
    /// The only method here without a userId parameter.
    /// </summary>
    Task<IReadOnlyCollection<ExpenseCategoryOptionResponse>> GetExpenseCategoriesAsync(
        CancellationToken cancellationToken);

    Task<FinanceDashboardResponse> GetDashboardAsync(
        long userId,
        IReadOnlyCollection<string> permissions,
        CancellationToken cancellationToken);

    /// <summary>
    /// Returns ApprovalRequestResponse, the same type IPayrollService.SubmitRunAsync returns and
    /// GetInboxAsync and GetHistoryAsync list.
    /// </summary>
    Task<ApprovalRequestResponse> SubmitExpenseAsync(
        SubmitExpenseApprovalRequest request,
        long userId,
        CancellationToken cancellationToken);

    Task<IReadOnlyCollection<ApprovalRequestResponse>> GetInboxAsync(
        long userId,
        IReadOnlyCollection<string> permissions,
        CancellationToken cancellationToken);

    Task<IReadOnlyCollection<ApprovalRequestResponse>> GetHistoryAsync(
        long userId,
        IReadOnlyCollection<string> permissions,
        CancellationToken cancellationToken);

    Task<ApprovalRequestHistoryResponse> GetRequestAsync(
        long requestId,
        long userId,
        IReadOnlyCollection<string> permissions,
        CancellationToken cancellationToken);

    Task<ApprovalDecisionResponse> DecideAsync(
        long requestId,
        ApprovalDecisionRequest request,
        long userId,
        IReadOnlyCollection<string> permissions,
        CancellationToken cancellationToken);

    Task<IReadOnlyCollection<ExpenseRecordResponse>> GetExpensesAsync(
        long userId,
        long? campusId,
        DateOnly? fromDate,
        DateOnly? toDate,
        CancellationToken cancellationToken);

    Task<ExpenseReportSnapshotResponse> GetExpenseReportSnapshotAsync(
        long userId,
        long? campusId,
        CancellationToken cancellationToken);
}
