/*
 * Exposes the finance operations (fee reports, invoices and invoice batches, fee structures,
 * student fee accounts, payments, due and collection summaries, and expenses) by forwarding every
 * call unchanged to the injected finance repository. No method here validates, transforms or
 * combines data. Each method returns the repository's task directly, so results, exceptions and
 * cancellation come straight from the repository. The user id and super-admin flag that many
 * methods take are handed through as given, so this class does no filtering by user.
 */
using BelbeTro.Finance.Contracts;

namespace BelbeTro.Finance.Application;

public sealed class FinanceService : IFinanceService
{
    /// <summary>
    /// Set once in the constructor and read by every method; the service keeps no other state
    /// between calls.
    /// </summary>
    private readonly IFinanceRepository _repository;

    public FinanceService(IFinanceRepository repository)
    {
        _repository = repository;
    }

    /// <summary>
    /// Returns the repository's task itself instead of awaiting it, so a faulted or cancelled task
    /// reaches the caller as it is. Null academic year or campus ids are passed on as null, not
    /// replaced with defaults.
    /// </summary>
    public Task<FeeReportSnapshotResponse> GetFeeReportSnapshotAsync(long? academicYearId, long? campusId, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
        => _repository.GetFeeReportSnapshotAsync(academicYearId, campusId, userId, isSuperAdmin, cancellationToken);

    /// <summary>
    /// Takes no user id or super-admin flag, so nothing in this class limits invoice creation by
    /// caller; the request object is forwarded as is.
    /// </summary>
    public Task<FeeInvoiceResponse> CreateInvoiceAsync(CreateFeeInvoiceRequest request, CancellationToken cancellationToken)
        => _repository.CreateInvoiceAsync(request, cancellationToken);

    /// <summary>
    /// Filters, the paging window (skip, take) and the caller identity are forwarded in the same
    /// order. No bounds are applied here, so a zero or negative take reaches the repository
    /// unchanged.
    /// </summary>
    public Task<IReadOnlyCollection<FeeInvoiceGridRowResponse>> GetInvoicesAsync(long? campusId, string? campusName, string? status, string? search, int skip, int take, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
        => _repository.GetInvoicesAsync(campusId, campusName, status, search, skip, take, userId, isSuperAdmin, cancellationToken);

    public Task<FeeInvoiceStatusResponse> SetInvoiceStatusAsync(long invoiceId, SetFeeInvoiceStatusRequest request, CancellationToken cancellationToken)
        => _repository.SetInvoiceStatusAsync(invoiceId, request, cancellationToken);

    /// <summary>
    /// The invoice id travels separately from the request body, and this method does not compare
    /// the two before passing them on.
    /// </summary>
    public Task<FeeInvoiceBadDebtResponse> WriteOffInvoiceAsBadDebtAsync(long invoiceId, WriteOffFeeInvoiceRequest request, CancellationToken cancellationToken)
        => _repository.WriteOffInvoiceAsBadDebtAsync(invoiceId, request, cancellationToken);

    public Task<IReadOnlyCollection<FeeReportStructureRowResponse>> GetFeeStructuresAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken)
        => _repository.GetFeeStructuresAsync(userId, isSuperAdmin, cancellationToken);

    public Task<FinanceEntityCreatedResponse> CreateFeeStructureAsync(CreateFeeStructureRequest request, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
        => _repository.CreateFeeStructureAsync(request, userId, isSuperAdmin, cancellationToken);

    /// <summary>
    /// Updates reuse the create request shape. The bool result comes straight from the repository,
    /// and this class gives false no meaning beyond passing it on.
    /// </summary>
    public Task<bool> UpdateFeeStructureAsync(long feeStructureId, CreateFeeStructureRequest request, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
        => _repository.UpdateFeeStructureAsync(feeStructureId, request, userId, isSuperAdmin, cancellationToken);

    public Task<bool> DeleteFeeStructureAsync(long feeStructureId, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
        => _repository.DeleteFeeStructureAsync(feeStructureId, userId, isSuperAdmin, cancellationToken);

    public Task<FinanceEntityCreatedResponse> CreateStudentFeeAccountAsync(CreateStudentFeeAccountRequest request, CancellationToken cancellationToken)
        => _repository.CreateStudentFeeAccountAsync(request, cancellationToken);

    public Task<FeePaymentResponse> CreateFeePaymentAsync(CreateFeePaymentRequest request, CancellationToken cancellationToken)
        => _repository.CreateFeePaymentAsync(request, cancellationToken);

    /// <summary>
    /// Neither payment method calls the other, and both return the same response type, so the
    /// caller decides which path to use.
    /// </summary>
    public Task<FeePaymentResponse> CreateAutoFeePaymentAsync(CreateAutoFeePaymentRequest request, CancellationToken cancellationToken)
        => _repository.CreateAutoFeePaymentAsync(request, cancellationToken);

    public Task<BulkFeeInvoiceGenerationResponse> GenerateMonthlyInvoicesAsync(GenerateMonthlyFeeInvoicesRequest request, CancellationToken cancellationToken)
        => _repository.GenerateMonthlyInvoicesAsync(request, cancellationToken);

    public Task<IReadOnlyCollection<FeeBillingEnrollmentOptionResponse>> GetBillingEnrollmentOptionsAsync(long academicYearId, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
        => _repository.GetBillingEnrollmentOptionsAsync(academicYearId, userId, isSuperAdmin, cancellationToken);

    /// <summary>
    /// Argument order must match the repository signature exactly, because the adjacent nullable
    /// longs (campus, grade level, section, route) would still compile if swapped. A null month or
    /// id is forwarded as null.
    /// </summary>
    public Task<FeeBillingPreviewResponse> GetBillingPreviewAsync(
        long academicYearId,
        string? invoiceMonth,
        DateOnly invoiceDate,
        long? campusId,
        long? gradeLevelId,
        long? sectionId,
        long? routeId,
        bool includeTransportFeeHeads,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken)
        => _repository.GetBillingPreviewAsync(academicYearId, invoiceMonth, invoiceDate, campusId, gradeLevelId, sectionId, routeId, includeTransportFeeHeads, userId, isSuperAdmin, cancellationToken);

    public Task<IReadOnlyCollection<FeeInvoiceBatchResponse>> GetInvoiceBatchesAsync(int take, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
        => _repository.GetInvoiceBatchesAsync(take, userId, isSuperAdmin, cancellationToken);

    public Task<IReadOnlyCollection<FeeInvoiceGridRowResponse>> GetInvoiceBatchBreakupAsync(long batchId, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
        => _repository.GetInvoiceBatchBreakupAsync(batchId, userId, isSuperAdmin, cancellationToken);

    /// <summary>
    /// Like deleting a batch below, this method takes only the batch id, so no caller identity
    /// reaches the repository.
    /// </summary>
    public Task<FeeInvoiceBatchResponse> MarkInvoiceBatchPrintedAsync(long batchId, CancellationToken cancellationToken)
        => _repository.MarkInvoiceBatchPrintedAsync(batchId, cancellationToken);

    public Task DeleteInvoiceBatchAsync(long batchId, CancellationToken cancellationToken)
        => _repository.DeleteInvoiceBatchAsync(batchId, cancellationToken);

    /// <summary>
    /// minOutstanding and take are forwarded without range checks, so any threshold or limit logic
    /// is left to the repository.
    /// </summary>
    public Task<IReadOnlyCollection<FeeStudentDueSummaryResponse>> GetDueSummariesAsync(
        long? campusId,
        long? gradeLevelId,
        long? sectionId,
        string? search,
        decimal minOutstanding,
        int take,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken)
        => _repository.GetDueSummariesAsync(campusId, gradeLevelId, sectionId, search, minOutstanding, take, userId, isSuperAdmin, cancellationToken);

    public Task<FeeCollectionSummaryResponse> GetCollectionSummaryAsync(FeeCollectionSummaryRequest request, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
        => _repository.GetCollectionSummaryAsync(request, userId, isSuperAdmin, cancellationToken);

    public Task<FinanceEntityCreatedResponse> CreateExpenseCategoryAsync(CreateExpenseCategoryRequest request, CancellationToken cancellationToken)
        => _repository.CreateExpenseCategoryAsync(request, cancellationToken);

    /// <summary>
    /// Expense transactions share the generic created-entity response with fee structures, student
    /// accounts and expense categories.
    /// </summary>
    public Task<FinanceEntityCreatedResponse> CreateExpenseTransactionAsync(CreateExpenseTransactionRequest request, CancellationToken cancellationToken)
        => _repository.CreateExpenseTransactionAsync(request, cancellationToken);
}
