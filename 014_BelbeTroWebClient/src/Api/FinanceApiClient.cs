/*
 * Holds a single constructor-injected shared client, and each method returns that client's task
 * directly. The paged and filtered lists declare their own defaults for skip, take and minimum
 * outstanding. Those values are what reach the shared client whenever a caller omits them, because
 * every argument is forwarded explicitly.
 */
namespace BelbeTro.Web.Client.Api;

/// <summary>
/// Forwards fee, expense, payroll and accounting calls to BelbeTroApiClient unchanged.
/// </summary>
public sealed class FinanceApiClient
{
    private readonly BelbeTroApiClient _api;

    public FinanceApiClient(BelbeTroApiClient api) => _api = api;

    /// <summary>
    /// Both campusId and campusName are forwarded, and how they combine is up to the shared client.
    /// When a caller gives neither skip nor take, 0 and 50 are sent.
    /// </summary>
    public Task<IReadOnlyCollection<FeeInvoiceGridRowResponse>> GetFeeInvoicesAsync(long? campusId, string? campusName, string? status, string? search, int skip = 0, int take = 50) =>
        _api.GetFeeInvoicesAsync(campusId, campusName, status, search, skip, take);

    public Task<FeeReportSnapshotResponse> GetFeeReportSnapshotAsync(long? academicYearId = null, long? campusId = null) =>
        _api.GetFeeReportSnapshotAsync(academicYearId, campusId);

    public Task<(FeeInvoiceStatusResponse? Response, string Message)> SetFeeInvoiceStatusAsync(long invoiceId, SetFeeInvoiceStatusRequest request) =>
        _api.SetFeeInvoiceStatusAsync(invoiceId, request);

    /// <summary>
    /// reason is a required string and is not checked for empty here.
    /// </summary>
    public Task<(FeeInvoiceBadDebtResponse? Response, string Message)> WriteOffFeeInvoiceAsBadDebtAsync(long invoiceId, string reason) =>
        _api.WriteOffFeeInvoiceAsBadDebtAsync(invoiceId, reason);

    public Task<FinanceDashboardResponse> GetFinanceDashboardAsync() => _api.GetFinanceDashboardAsync();

    public Task<IReadOnlyCollection<FinanceCampusAccessResponse>> GetFinanceCampusesAsync() =>
        _api.GetFinanceCampusesAsync();

    /// <summary>
    /// All three filters default to null, and the dates are DateOnly, so no time part is sent.
    /// </summary>
    public Task<IReadOnlyCollection<ExpenseRecordResponse>> GetExpensesAsync(long? campusId = null, DateOnly? fromDate = null, DateOnly? toDate = null) =>
        _api.GetExpensesAsync(campusId, fromDate, toDate);

    public Task<ExpenseReportSnapshotResponse> GetExpenseReportSnapshotAsync(long? campusId = null) =>
        _api.GetExpenseReportSnapshotAsync(campusId);

    public Task<PayrollDashboardResponse> GetPayrollDashboardAsync() => _api.GetPayrollDashboardAsync();
    /// <summary>
    /// take defaults to 50, the same as for fee invoices.
    /// </summary>
    public Task<IReadOnlyCollection<PayrollRunSummaryResponse>> GetPayrollRunsAsync(long? campusId = null, int take = 50) =>
        _api.GetPayrollRunsAsync(campusId, take);
    public Task<PayrollRunDetailResponse?> GetPayrollRunAsync(long payrollRunId) => _api.GetPayrollRunAsync(payrollRunId);

    public Task<AccountingReportSnapshotResponse> GetAccountingReportSnapshotAsync(long? campusId = null) =>
        _api.GetAccountingReportSnapshotAsync(campusId);

    /// <summary>
    /// minOutstanding defaults to 0 as a decimal and take defaults to 200. Both are forwarded even
    /// when the caller omits them.
    /// </summary>
    public Task<IReadOnlyCollection<FeeStudentDueSummaryResponse>> GetFeeDueSummariesAsync(
        long? campusId,
        long? gradeLevelId,
        long? sectionId,
        string? search,
        decimal minOutstanding = 0,
        int take = 200) => _api.GetFeeDueSummariesAsync(campusId, gradeLevelId, sectionId, search, minOutstanding, take);

    /// <summary>
    /// The date range is required, while campus and payment mode default to null.
    /// </summary>
    public Task<FeeCollectionSummaryResponse> GetFeeCollectionSummaryAsync(
        DateOnly fromDate,
        DateOnly toDate,
        long? campusId = null,
        string? paymentMode = null) => _api.GetFeeCollectionSummaryAsync(fromDate, toDate, campusId, paymentMode);

    public Task<BulkFeeInvoiceGenerationResponse> GenerateMonthlyFeeInvoicesAsync(GenerateMonthlyFeeInvoicesRequest request) =>
        _api.GenerateMonthlyFeeInvoicesAsync(request);

    /// <summary>
    /// Returns FeePaymentResponse directly, with no nullable result and no message, unlike the
    /// tuple-returning status and write-off calls in this class.
    /// </summary>
    public Task<FeePaymentResponse> CreateFeePaymentDetailedAsync(CreateFeePaymentRequest request) =>
        _api.CreateFeePaymentDetailedAsync(request);
}
