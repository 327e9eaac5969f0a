/*
 * Checks expense submissions and approval decisions before handing them to a finance workflow
 * repository, and passes every other call straight through to it. Submitting and deciding are the
 * only methods that inspect their input, and they throw InvalidOperationException at the first
 * failed check, so the repository is never called for such input. Read methods add no logic of
 * their own. The only state is the repository given to the constructor.
 */
using BelbeTro.Finance.Contracts;

namespace BelbeTro.Finance.Application;

public sealed class FinanceWorkflowService : IFinanceWorkflowService
{
    /// <summary>
    /// Uses case-insensitive ordinal matching, so "approved" or "REJECTED" passes the decision
    /// check below.
    /// </summary>
    private static readonly HashSet<string> Decisions = new(StringComparer.OrdinalIgnoreCase)
    {
        "Approved", "Rejected", "Returned"
    };

    /// <summary>
    /// Set once in the constructor; every method delegates to it.
    /// </summary>
    private IFinanceWorkflowRepository _repository;
    public FinanceWorkflowService(IFinanceWorkflowRepository repository) => _repository = repository;

    public Task<IReadOnlyCollection<FinanceCampusAccessResponse>> GetAccessibleCampusesAsync(long userId, CancellationToken cancellationToken)
        => _repository.GetAccessibleCampusesAsync(userId, cancellationToken);

    public Task<IReadOnlyCollection<ExpenseCategoryOptionResponse>> GetExpenseCategoriesAsync(CancellationToken cancellationToken)
        => _repository.GetExpenseCategoriesAsync(cancellationToken);

    /// <summary>
    /// The user id and permissions go to the repository unchanged; this class applies no filtering
    /// of its own.
    /// </summary>
    public Task<FinanceDashboardResponse> GetDashboardAsync(long userId, IReadOnlyCollection<string> permissions, CancellationToken cancellationToken)
        => _repository.GetDashboardAsync(userId, permissions, cancellationToken);

    public Task<ApprovalRequestResponse> SubmitExpenseAsync(SubmitExpenseApprovalRequest request, long userId, CancellationToken cancellationToken)
    {
        // Checks run in order and the first failure throws, so a request with both CampusId 0 and
        // Amount 0 reports only the missing campus. Zero and negative values are rejected alike.
        if (request.CampusId <= 0) throw new InvalidOperationException("Campus is required.");
        if (request.ExpenseCategoryId <= 0) throw new InvalidOperationException("Expense category is required.");
        if (request.Amount <= 0) throw new InvalidOperationException("Expense amount must be greater than zero.");
        // Rejects null, empty and whitespace-only payment modes, such as "  ".
        if (string.IsNullOrWhiteSpace(request.PaymentMode)) throw new InvalidOperationException("Payment mode is required.");
        return _repository.SubmitExpenseAsync(request, userId, cancellationToken);
    }

    public Task<IReadOnlyCollection<ApprovalRequestResponse>> GetInboxAsync(long userId, IReadOnlyCollection<string> permissions, CancellationToken cancellationToken)
        => _repository.GetInboxAsync(userId, permissions, cancellationToken);

    public Task<IReadOnlyCollection<ApprovalRequestResponse>> GetHistoryAsync(long userId, IReadOnlyCollection<string> permissions, CancellationToken cancellationToken)
        => _repository.GetHistoryAsync(userId, permissions, cancellationToken);

    public Task<ApprovalRequestHistoryResponse> GetRequestAsync(long requestId, long userId, IReadOnlyCollection<string> permissions, CancellationToken cancellationToken)
        => _repository.GetRequestAsync(requestId, userId, permissions, cancellationToken);

    public Task<ApprovalDecisionResponse> DecideAsync(long requestId, ApprovalDecisionRequest request, long userId, IReadOnlyCollection<string> permissions, CancellationToken cancellationToken)
    {
        if (requestId <= 0) throw new InvalidOperationException("Approval request is required.");
        if (!Decisions.Contains(request.Decision)) throw new InvalidOperationException("Decision must be Approved, Rejected, or Returned.");
        // Remarks are optional only for approval, compared case-insensitively: "APPROVED" with no
        // remarks passes, while "Returned" with remarks "  " throws.
        if (!request.Decision.Equals("Approved", StringComparison.OrdinalIgnoreCase) && string.IsNullOrWhiteSpace(request.Remarks))
            throw new InvalidOperationException("Remarks are required when rejecting or returning a request.");
        return _repository.DecideAsync(requestId, request, userId, permissions, cancellationToken);
    }

    /// <summary>
    /// The campus filter and date range are passed through without any checks.
    /// </summary>
    public Task<IReadOnlyCollection<ExpenseRecordResponse>> GetExpensesAsync(long userId, long? campusId, DateOnly? fromDate, DateOnly? toDate, CancellationToken cancellationToken)
        => _repository.GetExpensesAsync(userId, campusId, fromDate, toDate, cancellationToken);

    public Task<ExpenseReportSnapshotResponse> GetExpenseReportSnapshotAsync(long userId, long? campusId, CancellationToken cancellationToken)
        => _repository.GetExpenseReportSnapshotAsync(userId, campusId, cancellationToken);
}
