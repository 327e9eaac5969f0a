/*
 * Declares the fee-side finance operations: reports, invoices and their status, bad-debt
 * write-off, fee structures, student fee accounts, payments, monthly and batched invoice
 * generation, due and collection summaries, and expense categories and transactions. Every read
 * method takes userId and isSuperAdmin beside its filters, and so do fee-structure create, update
 * and delete. The other writes take only a request object or an id. Each method ends with a
 * CancellationToken.
 */
using BelbeTro.Finance.Contracts;

namespace BelbeTro.Finance.Application;

public interface IFinanceService
{
    /// <summary>
    /// Both filters are nullable, so a caller may supply either, both or neither.
    /// </summary>
    Task<FeeReportSnapshotResponse> GetFeeReportSnapshotAsync(
        long? academicYearId,
        long? campusId,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken);
    Task<FeeInvoiceResponse> CreateInvoiceAsync(
        CreateFeeInvoiceRequest request,
        CancellationToken cancellationToken);
    /// <summary>
    /// Campus can be passed as an id, a name or both, and skip and take page the rows. The row type
    /// is the same one GetInvoiceBatchBreakupAsync returns.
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
    Task<FeeInvoiceStatusResponse> SetInvoiceStatusAsync(
        long invoiceId,
        SetFeeInvoiceStatusRequest request,
        CancellationToken cancellationToken);
    Task<FeeInvoiceBadDebtResponse> WriteOffInvoiceAsBadDebtAsync(
        long invoiceId,
        WriteOffFeeInvoiceRequest request,
        CancellationToken cancellationToken);
    Task<IReadOnlyCollection<FeeReportStructureRowResponse>> GetFeeStructuresAsync(
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken);
    Task<FinanceEntityCreatedResponse> CreateFeeStructureAsync(
        CreateFeeStructureRequest request,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken);
    /// <summary>
    /// Takes the same request type as CreateFeeStructureAsync and reports its outcome only as a
    /// bool, as does DeleteFeeStructureAsync.
    /// </summary>
    Task<bool> UpdateFeeStructureAsync(long feeStructureId, CreateFeeStructureRequest request, long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    Task<bool> DeleteFeeStructureAsync(long feeStructureId, long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    Task<FinanceEntityCreatedResponse> CreateStudentFeeAccountAsync(
        CreateStudentFeeAccountRequest request,
        CancellationToken cancellationToken);
    Task<FeePaymentResponse> CreateFeePaymentAsync(
        CreateFeePaymentRequest request,
        CancellationToken cancellationToken);
    /// <summary>
    /// Returns the same FeePaymentResponse as CreateFeePaymentAsync but takes its own request type.
    /// </summary>
    Task<FeePaymentResponse> CreateAutoFeePaymentAsync(
        CreateAutoFeePaymentRequest request,
        CancellationToken cancellationToken);
    Task<BulkFeeInvoiceGenerationResponse> GenerateMonthlyInvoicesAsync(
        GenerateMonthlyFeeInvoicesRequest request,
        CancellationToken cancellationToken);
    Task<IReadOnlyCollection<FeeBillingEnrollmentOptionResponse>> GetBillingEnrollmentOptionsAsync(
        long academicYearId,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken);
    /// <summary>
    /// academicYearId is the only required scope filter, while campus, grade level, section and
    /// route are nullable. The month is a string while the date is a DateOnly, and
    /// includeTransportFeeHeads is a separate switch.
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
    Task<IReadOnlyCollection<FeeInvoiceBatchResponse>> GetInvoiceBatchesAsync(
        int take,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken);
    Task<IReadOnlyCollection<FeeInvoiceGridRowResponse>> GetInvoiceBatchBreakupAsync(
        long batchId,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken);
    /// <summary>
    /// Takes no userId or isSuperAdmin, unlike the batch reads above; DeleteInvoiceBatchAsync takes
    /// none either and returns no result.
    /// </summary>
    Task<FeeInvoiceBatchResponse> MarkInvoiceBatchPrintedAsync(
        long batchId,
        CancellationToken cancellationToken);
    Task DeleteInvoiceBatchAsync(
        long batchId,
        CancellationToken cancellationToken);
    /// <summary>
    /// minOutstanding is a required decimal, and take limits the rows with no skip offset, unlike
    /// GetInvoicesAsync.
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
    Task<FinanceEntityCreatedResponse> CreateExpenseCategoryAsync(
        CreateExpenseCategoryRequest request,
        CancellationToken cancellationToken);
    Task<FinanceEntityCreatedResponse> CreateExpenseTransactionAsync(
        CreateExpenseTransactionRequest request,
        CancellationToken cancellationToken);
}
