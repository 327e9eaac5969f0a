/*
 * Declares the fee and expense data contract. It covers invoices, fee structures, student fee
 * accounts, payments, monthly and batch invoice generation, due and collection summaries, and
 * expense records. Many reads and some writes take the caller's user id and a super-admin flag, so
 * results can vary by caller. Requests and responses are records from the Contracts namespace, and
 * every member is asynchronous with a trailing CancellationToken.
 */
using BelbeTro.Finance.Contracts;

namespace BelbeTro.Finance.Application;

public interface IFinanceRepository
{
    /// <summary>
    /// Academic year and campus are both nullable, so either one or both can be left out of the
    /// snapshot request.
    /// </summary>
    Task<FeeReportSnapshotResponse> GetFeeReportSnapshotAsync(
        long? academicYearId,
        long? campusId,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken);

    Task<FeeInvoiceResponse> CreateInvoiceAsync(CreateFeeInvoiceRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// Takes a campus id and a campus name side by side, plus status and free-text filters, with
    /// skip and take for paging.
    /// </summary>
    Task<IReadOnlyCollection<FeeInvoiceGridRowResponse>> GetInvoicesAsync(
        long? campusId,
        string? campusName,
        string? status,
        string? search,
        int skip,
        int take,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken);
    Task<FeeInvoiceStatusResponse> SetInvoiceStatusAsync(long invoiceId, SetFeeInvoiceStatusRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// A bad-debt write-off has its own request and response types, separate from the plain status
    /// change above.
    /// </summary>
    Task<FeeInvoiceBadDebtResponse> WriteOffInvoiceAsBadDebtAsync(long invoiceId, WriteOffFeeInvoiceRequest request, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<FeeReportStructureRowResponse>> GetFeeStructuresAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    Task<FinanceEntityCreatedResponse> CreateFeeStructureAsync(CreateFeeStructureRequest request, long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    /// <summary>
    /// Update and delete return only a bool, not a response record, and they reuse
    /// CreateFeeStructureRequest for the new values.
    /// </summary>
    Task<bool> UpdateFeeStructureAsync(long feeStructureId, CreateFeeStructureRequest request, long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    Task<bool> DeleteFeeStructureAsync(long feeStructureId, long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    Task<FinanceEntityCreatedResponse> CreateStudentFeeAccountAsync(CreateStudentFeeAccountRequest request, CancellationToken cancellationToken);
    Task<FeePaymentResponse> CreateFeePaymentAsync(CreateFeePaymentRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// Automatic payments take their own request type but return the same FeePaymentResponse as
    /// manual payments.
    /// </summary>
    Task<FeePaymentResponse> CreateAutoFeePaymentAsync(CreateAutoFeePaymentRequest request, CancellationToken cancellationToken);
    Task<BulkFeeInvoiceGenerationResponse> GenerateMonthlyInvoicesAsync(GenerateMonthlyFeeInvoicesRequest request, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<FeeBillingEnrollmentOptionResponse>> GetBillingEnrollmentOptionsAsync(
        long academicYearId,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken);
    /// <summary>
    /// The preview needs a year, a month string and an invoice date. Campus, grade, section and
    /// route are optional narrowing filters, and a flag decides whether transport fee heads are
    /// included.
    /// </summary>
    Task<FeeBillingPreviewResponse> GetBillingPreviewAsync(
        long academicYearId,
        string invoiceMonth,
        DateOnly invoiceDate,
        long? campusId,
        long? gradeLevelId,
        long? sectionId,
        long? routeId,
        bool includeTransportFeeHeads,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken);
    Task<IReadOnlyCollection<FeeInvoiceBatchResponse>> GetInvoiceBatchesAsync(int take, long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    /// <summary>
    /// The breakup of one batch is returned as invoice grid rows, the same row type the invoice
    /// listing uses.
    /// </summary>
    Task<IReadOnlyCollection<FeeInvoiceGridRowResponse>> GetInvoiceBatchBreakupAsync(
        long batchId,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken);
    Task<FeeInvoiceBatchResponse> MarkInvoiceBatchPrintedAsync(long batchId, CancellationToken cancellationToken);
    /// <summary>
    /// Deletion returns no value and, unlike the batch reads, takes no user id or super-admin flag.
    /// </summary>
    Task DeleteInvoiceBatchAsync(long batchId, CancellationToken cancellationToken);
    /// <summary>
    /// minOutstanding is a decimal threshold on the outstanding amount, set next to the location
    /// and search filters.
    /// </summary>
    Task<IReadOnlyCollection<FeeStudentDueSummaryResponse>> GetDueSummariesAsync(
        long? campusId,
        long? gradeLevelId,
        long? sectionId,
        string? search,
        decimal minOutstanding,
        int take,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken);
    Task<FeeCollectionSummaryResponse> GetCollectionSummaryAsync(
        FeeCollectionSummaryRequest request,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken);
    /// <summary>
    /// The expense writes take no user or super-admin arguments and return only a created-entity
    /// response.
    /// </summary>
    Task<FinanceEntityCreatedResponse> CreateExpenseCategoryAsync(CreateExpenseCategoryRequest request, CancellationToken cancellationToken);
    Task<FinanceEntityCreatedResponse> CreateExpenseTransactionAsync(CreateExpenseTransactionRequest request, CancellationToken cancellationToken);
}
